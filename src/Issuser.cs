/*
 * Holds three settable strings, Id, Name and LogoPath, with no logic.
 */
using System;
using System.Web;

public class Issuser
{
    public Issuser()
    {
    }

    public String Id { get; set; }
    public String Name { get; set; }
    public String LogoPath { get; set; }
}

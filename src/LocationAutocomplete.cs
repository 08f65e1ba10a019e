/*
 * ASMX web service whose one web method, GetLocations, returns the same fixed two-item list of
 * place names on every call.
 */
using System.Web;
using System.Web.Services;

[WebService(Namespace = "http://tempuri.org/")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
public class LocationAutocomplete : System.Web.Services.WebService
{

    public LocationAutocomplete()
    {
    }

    [WebMethod]
    public string[] GetLocations()
    {
        return new string[] { "BeiJing", "ShangHai" };
    }
    
}

/*
 * Property bag that pairs a search type and filter value with a page number.
 */
using System.Web;

public class SearchCriteria
{
    public string SearchType { get; set; }
    public object FilterValue { get; set; }
    public int pageNumber { get; set; }
    public SearchCriteria()
    {
    }
}

/*
 * Checks that GetLocations returns exactly these two names, in this order.
 */
using Xunit;

public class LocationAutocompleteTests
{
    [Fact]
    public void GetLocationsAnswersTheTwoNames()
    {
        Assert.Equal(new[] { "BeiJing", "ShangHai" }, new LocationAutocomplete().GetLocations());
    }
}

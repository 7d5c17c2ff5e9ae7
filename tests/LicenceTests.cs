using System.Text.RegularExpressions;
using Xunit;

public class LicenceTests
{
    [Fact]
    public void ProductsRefuseWithoutALicenceAndIgnoreABadKey()
    {
        var viewer = new License.License3DViewer();
        var curves = new License.LicenseOptimizeCurves();
        Assert.False(viewer.EnsureLicensed());
        Assert.False(curves.EnsureLicensed());
        Assert.Equal("", viewer.LicenseKey);
        Assert.Equal("", curves.LicenseKey);
        viewer.LicenseKey = "not a licence";
        curves.LicenseKey = System.Convert.ToBase64String(new byte[16]);
        Assert.False(viewer.EnsureLicensed());
        // A rejected key is cleared, so the property reads back empty.
        Assert.Equal("", curves.LicenseKey);
        var check = new License.LicenseCheck();
        // With an empty key, every product id from 1 to 9 gives an empty result.
        for (int id = 1; id <= 9; id++)
            Assert.Equal("", check.License(id, "", Security.HardwareIdentifier.GetIdentifier(id)));
    }

    [Fact]
    public void HardwareIdIsStableAndGroupedHex()
    {
        // The pattern is eight groups of four upper-case hex digits joined by '-', and each call
        // must give the same string.
        var pattern = new Regex("^[0-9A-F]{4}(-[0-9A-F]{4}){7}$");
        foreach (int id in new[] { 1, 9 })
        {
            string hardware = Security.HardwareIdentifier.GetIdentifier(id);
            string machine = Security.MachineKeyProvider.GetKey(id);
            Assert.Matches(pattern, hardware);
            Assert.Matches(pattern, machine);
            Assert.Equal(hardware, Security.HardwareIdentifier.GetIdentifier(id));
            Assert.Equal(machine, Security.MachineKeyProvider.GetKey(id));
        }
    }
}

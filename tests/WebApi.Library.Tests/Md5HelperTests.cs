using System.Text;
using net.xBei.Helper;

namespace WebApi.Library.Tests;

public class Md5HelperTests
{
    [Fact]
    public void DigestsMatchKnownValues()
    {
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", "abc".MD5Encrypt());
        // The 16-character form is characters 8–23 of the 32-character digest.
        Assert.Equal("3cd24fb0d6963f7d", "abc".MD5Encrypt16());
        // The count hashes again: the hex of the first digest is hashed a second time.
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72".MD5Encrypt(), "abc".MD5Encrypt(2));
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", new MemoryStream(Encoding.UTF8.GetBytes("abc")).MD5Encrypt());
        var file = Path.GetTempFileName();
        File.WriteAllText(file, "中文");
        // File.WriteAllText writes UTF-8 with no BOM, so this is the digest of the UTF-8 bytes
        // alone.
        Assert.Equal("a7bac2239fcdcb3a067903d8077c4a07", file.FileMd5());
        File.Delete(file);
    }
}

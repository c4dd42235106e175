/*
 * Tests the text, file, formatting and JSON helpers. Encoding detection is checked on the same
 * Chinese text stored as plain UTF-8, UTF-8 with BOM, UTF-16 LE and BE with BOMs, and GB18030. The
 * file helpers run on a temporary tree that the test builds and removes.
 */
using System.Text;
using net.xBei.Helper;

namespace WebApi.Library.Tests;

public class TextTests
{
    const string Chinese = "中华人民共和国，这是一段用来检测编码的中文文本，包含足够多的常用汉字以便识别。";

    [Fact]
    public void ReadsEachEncoding()
    {
        // Called first, because .NET resolves GB18030 by name only after a code-page provider has
        // been registered.
        TextEncodingHelper.RegisterProvider();
        var utf8 = Encoding.UTF8.GetBytes(Chinese);
        foreach (var bytes in new[] {
            utf8, [0xEF, 0xBB, 0xBF, .. utf8],
            [0xFF, 0xFE, .. Encoding.Unicode.GetBytes(Chinese)], [0xFE, 0xFF, .. Encoding.BigEndianUnicode.GetBytes(Chinese)],
            Encoding.GetEncoding("GB18030").GetBytes(Chinese) })
        {
            // The stream overload and the byte-array overload must both give back the same text.
            Assert.Equal(Chinese, new MemoryStream(bytes).ReadStringAutoDecoding());
            Assert.Equal(Chinese, bytes.ReadStringAutoDecoding());
        }
        // A lone ASCII byte decodes to "A"; a UTF-16 LE BOM with nothing after it gives an empty
        // string.
        Assert.Equal(("A", ""), (new MemoryStream([0x41]).ReadStringAutoDecoding(), new MemoryStream([0xFF, 0xFE]).ReadStringAutoDecoding()));
    }

    [Fact]
    public void FileCalls()
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(root, "empty", "deeper"));
        Directory.CreateDirectory(Path.Combine(root, "full"));
        var file = Path.Combine(root, "full", "a.TXT");
        File.WriteAllText(file, "x");

        // Folders are removed bottom-up when empty: "empty" and its empty child go, while "full"
        // stays because it holds a file.
        IOHelper.RemoveBlankFolder(root);
        Assert.False(Directory.Exists(Path.Combine(root, "empty")));
        Assert.True(File.Exists(file));
        // Extensions match regardless of case, so ".TXT" matches ".txt".
        Assert.True(file.IsFileType(".doc", ".txt"));
        Assert.False(new FileInfo(file).IsFileType(".doc"));
        Assert.True(IOHelper.DeleteFile(file));
        // Deleting a file that is already gone still returns true.
        Assert.True(IOHelper.DeleteFile(file));
        IOHelper.SafeRemoveFolder(root);
        Assert.False(Directory.Exists(root));
    }

    [Fact]
    public void SizesUnicodeAndStrings()
    {
        // Units step by 1024 with up to two decimals and no trailing zeros: 1536 is 1.5KB, and
        // 2^51 bytes stays as 2048TB because TB is the largest unit.
        Assert.Equal(["512B", "1.5KB", "1MB", "1.33GB", "2048TB"], new[] { 512d, 1536, 1048576, 1.33 * 1073741824, 2251799813685248 }.Select(n => n.ToFileSize().ToString()));
        // %uXXXX escapes become characters, and plain characters pass through.
        Assert.Equal("你好a", "%u4F60%u597Da".Unicode2String());
        // Keeps the first 3 and last 4 characters and replaces the middle 4 with '*'.
        Assert.Equal("138****5678", "13812345678".Mask(3, 4));
        Assert.Equal((true, true, false), ("a_b-c@x.com.cn".VerifyEmail(), "a.b+c@x.cn".VerifyEmail(), "a b@x.cn".VerifyEmail()));
        Assert.Equal((true, false), ("13812345678".VerifyMobile(), "1381234567".VerifyMobile()));
        Assert.Equal((true, false), ("Pa$$w0rd".VerifyPassword(), "密码".VerifyPassword()));
    }

    [Fact]
    public async Task JsonForms()
    {
        Assert.Equal(3, """{"Length":3}""".TryDeserialize<Dictionary<string, int>>()["Length"]);
        // Empty input, malformed JSON and a literal null all report failure.
        Assert.False("".TryDeserialize<int[]>(out _));
        Assert.False("{bad".TryDeserialize<int[]>(out _));
        Assert.False("null".TryDeserialize<int[]>(out _));
        // When parsing fails, the overload with a default returns that default.
        Assert.Equal([9], "bad".TryDeserialize<int[]>([9]));
        Assert.Equal(new[] { 1 }, await Task.FromResult("[1]").TryDeserializeAsync(Array.Empty<int>()));
        Assert.Equal((false, null), await Task.FromResult("x").TryDeserializeAsync<int[]>());
        Assert.Equal("""{"name":"中文"}""", new Dictionary<string, string> { ["name"] = "中文" }.ToJson());
        Assert.Equal("""{"name":"\u4E2D\u6587"}""", new Dictionary<string, string> { ["name"] = "中文" }.SerializeObject());
    }
}

/*
 * Exercises pure helpers with in-memory inputs: wallet JSON parsed into character data, the JSON
 * wrapper's writing and parsing, TriLib data and texture mappers resolving names against a built
 * zip and a list of picked files, reader lookup by extension, price shortening and array and time
 * helpers. No test shares state with another; each builds its input, calls the code once or a few
 * times and compares the result with literal expectations.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using Testing.TorreRaMarketplace;
using TriLibCore;
using TriLibCore.Interfaces;
using TriLibCore.Mappers;
using TriLibCore.Obj.Reader;
using TriLibCore.SFB;
using Xunit;

public class BuildTests
{
    [Fact]
    public void WalletJsonBecomesCharacters()
    {
        // Both entries keep their order and the lower-case number field is read as 42; an empty
        // JSON array must give an empty result, not null.
        CharacterData[] characters = CharacterData.ParseCharacters(
            "[{\"AssetName\":\"PolyPeer #17\",\"FullAsset\":\"polypeer0017\",\"ZipHash\":\"QmA\",\"ImageHash\":\"QmB\",\"number\":17}," +
            "{\"AssetName\":\"PolyPeer #42\",\"FullAsset\":\"polypeer0042\",\"ZipHash\":\"QmC\",\"ImageHash\":\"QmD\",\"number\":42}]");

        Assert.Equal(new[] { "polypeer0017", "polypeer0042" }, characters.Select(c => c.FullAsset));
        Assert.Equal(42, characters[1].number);
        Assert.Empty(CharacterData.ParseCharacters("[]"));
    }

    [Fact]
    public void JsonWrapsArraysAndReadsTheServerList()
    {
        var priorities = new[] { new JSON.LobbyPriority("country", "Germany"), new JSON.LobbyPriority("ping") };
        // A priority built with only a type is written with an empty string value, and a top-level
        // array is written as a bare JSON array, so an empty one is "[]".
        Assert.Equal("[{\"type\":\"country\",\"value\":\"Germany\"},{\"type\":\"ping\",\"value\":\"\"}]", JSON.stringify(priorities));
        Assert.Equal("[]", JSON.stringify(new JSON.LobbyPriority[0]));

        // The parse walks nested objects and arrays: count, then each server's host, location,
        // current lobbies with code, port and useWss, and the ingame code list.
        JSON.ServerList list = JSON.parse<JSON.ServerList>(
            "{\"count\":{\"total\":1,\"nonPrivate\":1},\"servers\":[{\"server\":{\"host\":\"eu\",\"port\":7000,\"location\":{\"country\":\"Germany\"}}," +
            "\"current\":{\"count\":1,\"activeLobbies\":[{\"code\":\"ABCDE\",\"port\":7001,\"useWss\":true}]},\"ingame\":[\"ABCDE\"]}]}");
        Assert.Equal(1, list.count.total);
        Assert.Equal("Germany", list.servers[0].server.location.country);
        Assert.Equal((ushort)7001, list.servers[0].current.activeLobbies[0].port);
        Assert.Contains("ABCDE", list.servers[0].ingame);
        // Malformed input must surface as exactly ArgumentException, since Assert.Throws does not
        // accept derived types.
        Assert.Throws<System.ArgumentException>(() => JSON.parse<JSON.ServerList>("{not json"));
    }

    /// <summary>
    /// Only Filename is set on this texture, and the texture mapper cases below differ only by that
    /// name.
    /// </summary>
    private class Picture : ITexture
    {
        public string Filename { get; set; }
    }

    [Fact]
    public void MappersFindFilesInZipsAndPickedFiles()
    {
        var memory = new MemoryStream();
        // IsStreamOwner is false so that disposing the zip writer, which writes the zip directory,
        // leaves the MemoryStream open to be read back.
        using (var zip = new ZipOutputStream(memory) { IsStreamOwner = false })
        {
            zip.PutNextEntry(new ZipEntry("textures/Wood.PNG"));
            zip.Write(new byte[] { 1, 2, 3 }, 0, 3);
            zip.PutNextEntry(new ZipEntry("model.obj"));
            zip.Write(new byte[] { 9 }, 0, 1);
        }
        // Rewinds the stream so ZipFile reads the archive from its start.
        memory.Position = 0;
        var zipContext = new AssetLoaderContext { CustomData = new ZipLoadCustomContextData { ZipFile = new ZipFile(memory) } };
        // A Windows path with another folder and other casing still finds "textures/Wood.PNG", and
        // the stream returned holds that entry's three bytes.
        Stream found = new ZipFileExternalDataMapper().Map(zipContext, "C:\\art\\wood.png", out _);
        Assert.Equal(new byte[] { 1, 2, 3 }, ((MemoryStream)found).ToArray());
        // A name with no matching entry gives null, while a context without zip custom data throws
        // instead of returning null.
        Assert.Null(new ZipFileExternalDataMapper().Map(zipContext, "stone.png", out _));
        Assert.Throws<System.Exception>(() => new ZipFileExternalDataMapper().Map(new AssetLoaderContext(), "wood.png", out _));

        // The first picked item has a name but no Stream; the second, with differently cased name,
        // carries one byte, 7.
        var picked = new AssetLoaderContext
        {
            CustomData = new List<ItemWithStream>
            {
                new ItemWithStream { Name = "/home/me/wood.png" },
                new ItemWithStream { Name = "/tmp/WOOD.png", Stream = new MemoryStream(new byte[] { 7 }) }
            }
        };
        // The second item is expected, even though the first has the same file name in the same
        // lower case.
        Assert.Equal("/tmp/WOOD.png", GetPath(new FilePickerExternalDataMapper(), picked, "textures/wood.png"));
        // An empty name must leave the out path null.
        Assert.Null(GetPath(new FilePickerExternalDataMapper(), picked, ""));
        // "Wood.png" resolves to the second item, so the byte read from the returned stream is 7.
        Assert.Equal(7, new FilePickerTextureMapper().Map(picked, new Picture { Filename = "Wood.png" }).Stream.ReadByte());
        Assert.Null(new FilePickerTextureMapper().Map(picked, new Picture { Filename = "stone.png" }));
        // A context whose custom data is not a picked-file list throws rather than giving null.
        Assert.Throws<System.Exception>(() => new FilePickerTextureMapper().Map(new AssetLoaderContext(), new Picture { Filename = "a.png" }));

        // Extensions are given without a leading dot; an unknown one yields null.
        Assert.IsType<ObjReader>(Readers.FindReaderForExtension("obj"));
        Assert.Null(Readers.FindReaderForExtension("txt"));
        Assert.Contains("glb", Readers.Extensions);
    }

    /// <summary>
    /// Map hands the resolved path back through its out parameter; this helper drops Map's return
    /// value and returns only that path.
    /// </summary>
    private static string GetPath(FilePickerExternalDataMapper mapper, AssetLoaderContext context, string name)
    {
        mapper.Map(context, name, out string path);
        return path;
    }

    [Fact]
    public void PricesAreCutToTheirUnit()
    {
        // Values under 1000 print whole; larger ones get K or M with a comma decimal and digits
        // cut rather than rounded: 56789 is 56.789 thousand and gives 56,7K, not 56,8K, and
        // 1234567 gives 1,2M.
        Assert.Equal("999", CybeLorHolder.adaPriceFormat(999));
        Assert.Equal("1,23K", CybeLorHolder.adaPriceFormat(1234));
        Assert.Equal("56,7K", CybeLorHolder.adaPriceFormat(56789));
        Assert.Equal("123K", CybeLorHolder.adaPriceFormat(123456));
        Assert.Equal("1,2M", CybeLorHolder.adaPriceFormat(1234567));
    }

    [Fact]
    public void ArrayHelpersWrapAndSplit()
    {
        // Index arguments wrap both ways in a three-element array: next after index 2 is the
        // element 1 at index 0, previous before index 0 is 3 at index 2. An empty array gives
        // index -1 and element 0, the default int.
        int[] three = { 1, 2, 3 };
        Assert.Equal(1, HelperFunction.GetNextElementInArray(three, 2));
        Assert.Equal(3, HelperFunction.GetPreviousElementInArray(three, 0));
        Assert.Equal(0, HelperFunction.GetNextIndexInArray(three, 2));
        Assert.Equal(2, HelperFunction.GetPreviousIndexInArray(three, 0));
        Assert.Equal(-1, HelperFunction.GetNextIndexInArray(new int[0], 0));
        Assert.Equal(0, HelperFunction.GetPreviousElementInArray(new int[0], 0));

        // Seven elements in rows of three give rows of 3, 3 and 1, the last row holding only the
        // 7.
        int[][] rows = HelperFunction.ArrayToMatrix(new[] { 1, 2, 3, 4, 5, 6, 7 }, 3);
        Assert.Equal(new[] { 3, 3, 1 }, rows.Select(r => r.Length));
        Assert.Equal(7, rows[2][0]);
        // 75.5 seconds is 1 minute, 15 seconds and 50 hundredths, each field padded to two digits.
        Assert.Equal("01:15.50", HelperFunction.FloatToTimeString(75.5f));
        // Only membership is checked, not how many elements come back or in what order.
        Assert.All(HelperFunction.RandomArrayElements(three, 10), x => Assert.Contains(x, three));
    }
}

/*
 * Tests ContentRoot against a fresh temporary folder made per test and deleted with its contents
 * in Dispose. Custom returns the game folder's subfolder when it can be made and written,
 * otherwise the same subfolder under the persistent path with fellBack set, and FolderUri turns a
 * folder into a file URI.
 */
using System;
using System.IO;
using GameCommons.CustomContent;
using Xunit;

public class ContentRootTests : IDisposable
{
    readonly string dir = Path.Combine(Path.GetTempPath(), "contentroot-" + Guid.NewGuid().ToString("N"));

    public ContentRootTests() { Directory.CreateDirectory(dir); }

    public void Dispose() { Directory.Delete(dir, true); }

    [Fact]
    public void UsesTheGameFoldersOwnFolderWhenWritable()
    {
        bool fellBack;
        string game = Path.Combine(dir, "game");
        string root = ContentRoot.Custom(game, Path.Combine(dir, "persistent"), "Custom", out fellBack);
        Assert.False(fellBack);
        Assert.Equal(Path.Combine(game, "Custom"), root);
        Assert.True(Directory.Exists(root));
        Assert.Empty(Directory.GetFileSystemEntries(root)); // the probe file is gone
    }

    [Fact]
    public void FallsBackToThePersistentCopyWhenTheGameFolderCantBeWritten()
    {
        // Tests run as root, so permissions won't stop a write: the game "folder" is a path under
        // a regular file, which can never be created.
        string file = Path.Combine(dir, "file");
        File.WriteAllText(file, "");
        bool fellBack;
        string persistent = Path.Combine(dir, "persistent");
        string root = ContentRoot.Custom(Path.Combine(file, "game"), persistent, "Custom", out fellBack);
        Assert.True(fellBack);
        Assert.Equal(Path.Combine(persistent, "Custom"), root);
        Assert.True(Directory.Exists(root));
    }

    [Fact]
    public void FolderUriIsAFileUriOfTheFullPath()
    {
        // A space and a # would break a URI joined as plain text; matching LocalPath to the full
        // path shows both are escaped and decoded back.
        string folder = Path.Combine(dir, "a b#c");
        Uri uri = new Uri(ContentRoot.FolderUri(folder));
        Assert.Equal("file", uri.Scheme);
        Assert.Equal(Path.GetFullPath(folder), uri.LocalPath);
    }
}

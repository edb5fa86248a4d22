/*
 * Tests for the store that keeps player-only settings as JSON files in a folder under the game
 * path. Each test instance gets its own temporary game folder and a monitor that records log
 * levels, and a missing file is created from a defaults factory. The tests check that broken or
 * null files fall back to defaults with one error and stay untouched, and that saves skip changes
 * that only differ in whitespace. Names with a path part or a non-JSON extension are rejected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DalroVel.Shared;
using StardewModdingAPI;
using Xunit;
using Settings = System.Collections.Generic.Dictionary<string, string>;

namespace FjordStorage.Tests;

/// <summary>Records what a mod logs.</summary>
internal class RecordingMonitor : IMonitor
{
    /// <summary>
    /// Only the level of each message is kept, so tests can count entries and check for errors but
    /// not read their text.
    /// </summary>
    public readonly List<LogLevel> Levels = new();

    public void Log(string message, LogLevel level) => this.Levels.Add(level);
}

/// <summary>The player-only settings under the game folder.</summary>
public class PlayerConfigStoreTests
{
    private readonly RecordingMonitor Monitor = new();
    private readonly ModHelper Helper = new(new ModLoader());
    /// <summary>
    /// Each test instance assigns the static game path to a fresh temporary directory, so every
    /// test starts with no config folder.
    /// </summary>
    private readonly string Folder = Path.Combine(Constants.GamePath = Directory.CreateTempSubdirectory().FullName, "ConfigFiles-v2");

    [Fact]
    public void LoadWritesDefaultsThenReadsTheFile()
    {
        // No file exists yet, so the default comes back and is written to disk.
        Assert.Equal("default", this.Load()["key"]);
        Assert.Contains("\"default\"", File.ReadAllText(Path.Combine(this.Folder, "a.json")));

        File.WriteAllText(Path.Combine(this.Folder, "a.json"), "{\"key\": \"saved\"}");
        Assert.Equal("saved", this.Load()["key"]);
        Assert.DoesNotContain(LogLevel.Error, this.Monitor.Levels);
    }

    [Theory]
    [InlineData("{ broken")]
    [InlineData("null")]
    public void BrokenFileGivesDefaultsLogsAndStays(string text)
    {
        Directory.CreateDirectory(this.Folder);
        File.WriteAllText(Path.Combine(this.Folder, "a.json"), text);
        Assert.Equal("default", this.Load()["key"]);
        // The single recorded entry must be an error: "null" parses as JSON but still counts as
        // broken, like a syntax error.
        Assert.Equal(LogLevel.Error, Assert.Single(this.Monitor.Levels));
        // The broken text must stay on disk as it was, not be replaced by defaults.
        Assert.Equal(text, File.ReadAllText(Path.Combine(this.Folder, "a.json")));
    }

    [Fact]
    public void SaveReplacesTheFileButSkipsWhitespaceOnlyChanges()
    {
        string path = Path.Combine(this.Folder, "a.json");
        var settings = new Settings { ["key"] = "a  b" };
        PlayerConfigStore.Save(this.Helper, this.Monitor, "a.json", settings);
        File.WriteAllText(path, "{\"key\" :\n \"a  b\"}");
        var time = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        // An old timestamp shows whether the next save rewrites the file.
        File.SetLastWriteTimeUtc(path, time);

        PlayerConfigStore.Save(this.Helper, this.Monitor, "a.json", settings);
        // The file differs only in whitespace between tokens, so neither its text nor its
        // timestamp change.
        Assert.Equal("{\"key\" :\n \"a  b\"}", File.ReadAllText(path));
        Assert.Equal(time, File.GetLastWriteTimeUtc(path));

        // Whitespace inside a string value is part of the data, so this counts as a change.
        settings["key"] = "a b";
        PlayerConfigStore.Save(this.Helper, this.Monitor, "a.json", settings);
        Assert.Contains("\"a b\"", File.ReadAllText(path));
        // After the rewrite, no temporary or backup file is left in the folder.
        Assert.Single(Directory.GetFiles(this.Folder));
        Assert.Empty(this.Monitor.Levels);
    }

    [Theory]
    [InlineData("../a.json")]
    [InlineData("a.txt")]
    public void NameMustBeABareJsonFile(string name)
    {
        // Both a parent-folder path and a non-JSON extension throw, on load and on save alike.
        Assert.Throws<ArgumentException>(() => PlayerConfigStore.Load<Settings>(this.Helper, this.Monitor, name));
        Assert.Throws<ArgumentException>(() => PlayerConfigStore.Save(this.Helper, this.Monitor, name, new Settings()));
    }

    private Settings Load() => PlayerConfigStore.Load(this.Helper, this.Monitor, "a.json", () => new Settings { ["key"] = "default" });
}

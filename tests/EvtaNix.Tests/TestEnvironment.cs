using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvtaNix.Tests
{
    /// <summary>
    /// Runs before any test: HOME (where Settings and LocalPaths live) and the database folder
    /// (|DataDirectory| of App.config) point into a new temporary folder, and Windows-1251 is
    /// registered for EDO content.
    /// </summary>
    internal static class TestEnvironment
    {
        internal static readonly string Root = Path.Combine(Path.GetTempPath(), "evtanix-tests-" + Guid.NewGuid().ToString("N"));

        [ModuleInitializer]
        internal static void Init()
        {
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("HOME", Root);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
            // GetFolderPath(ApplicationData) gives "" while ~/.config does not exist
            Directory.CreateDirectory(Path.Combine(Root, ".config"));
            AppDomain.CurrentDomain.SetData("DataDirectory", Root);
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }
    }
}

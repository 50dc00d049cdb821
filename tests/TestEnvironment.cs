using System;
using System.IO;
using MediaSync.Shared;
using Microsoft.Win32;
using Xunit;

// The tests share the registry, the language engine and AppHelper's state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MediaSync.Tests
{
    /// <summary>
    /// Starts each test as the programs start (AppHelper.init) over the tests' own registry key,
    /// and removes that key, the product key the migration creates and the test's folders after it.
    /// </summary>
    public abstract class TestEnvironment : IDisposable
    {
        public const string TestRegistryKey = @"Software\MediaSync.Tests";
        public const string ProductRegistryKey = @"Software\Pelmerel\Pelmerel Media Sync";

        private static readonly bool s_productKeyExisted = Registry.CurrentUser.OpenSubKey(ProductRegistryKey) != null;
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "MediaSync.Tests-" + Guid.NewGuid().ToString("N"));

        protected TestEnvironment()
        {
            Directory.CreateDirectory(m_folder);
            AppHelper.init(TestRegistryKey, new AppArgumentList(new string[0]));
        }

        /// <summary>A new empty folder that is deleted after the test.</summary>
        protected string NewFolder(string name)
        {
            return Directory.CreateDirectory(Path.Combine(m_folder, name)).FullName;
        }

        public virtual void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(TestRegistryKey, false);
            if (!s_productKeyExisted)
                Registry.CurrentUser.DeleteSubKeyTree(ProductRegistryKey, false);
            Directory.Delete(m_folder, true);
        }
    }
}

/*
 * Exercises RegistryHandler's reads, writes and deletes on a per-test key under HKEY_CURRENT_USER,
 * and RegistryMonitor's change events on that key. The GUID in the key keeps runs apart. Dispose
 * removes the whole tree and ignores a key that was never created.
 */
using System;
using System.Threading;
using Microsoft.Win32;
using weldaVo.Utilities;
using Xunit;

namespace weldaVo.Utilities.Tests
{
    /// <summary>Registry values through RegistryHandler and change events of RegistryMonitor.</summary>
    public class RegistryTests : IDisposable
    {
        private readonly string _key = @"Software\weldaVo.Tests\" + Guid.NewGuid().ToString("N");

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(_key, false);
        }

        [Fact]
        public void ValuesRoundTripAndMissingOrMistypedValuesGiveTheDefault()
        {
            RegistryHandler.SetStringValue(_key, "text", "hello");
            RegistryHandler.SetDWORDValue(Registry.CurrentUser, _key, "number", 7);

            Assert.Equal("hello", RegistryHandler.GetStringValue(RegistryHive.CurrentUser, _key, "text"));
            Assert.Equal(7, RegistryHandler.GetDWORDValue(_key, "number", 0));
            Assert.Equal(7u, RegistryHandler.GetDWORDValueEx(Registry.CurrentUser, _key, "number"));
            // Value names are sorted before the comparison, so the result does not depend on the
            // order in which they come back.
            Assert.Equal(new[] { "number", "text" }, RegistryHandler.GetValueNames(RegistryHive.CurrentUser, _key).ToArray().OrderBy());

            Assert.Equal("none", RegistryHandler.GetStringValue(_key, "missing", "none"));
            // Reading a string value as a DWORD gives the default, 3, instead of throwing.
            Assert.Equal(3, RegistryHandler.GetDWORDValue(_key, "text", 3));
            // GetDWORDValueEx reports a missing key as null rather than as a default.
            Assert.Null(RegistryHandler.GetDWORDValueEx(Registry.CurrentUser, _key + @"\absent", "number"));

            RegistryHandler.DeleteStringValue(_key, "text");
            Assert.Null(RegistryHandler.GetStringValue(_key, "text"));
        }

        [Fact]
        public void MonitorRaisesOnceForAChangeAndNotAfterStop()
        {
            RegistryHandler.SetStringValue(_key, "a", "1");
            int raised = 0;
            var monitor = new RegistryMonitor(RegistryHive.CurrentUser, _key);
            // The event is raised on another thread, so the handler counts with Interlocked and
            // the test sleeps before it reads the count.
            monitor.RegChanged += (sender, e) => Interlocked.Increment(ref raised);
            monitor.Start();

            // Creating a subkey and writing a value into it is expected to raise exactly one
            // event, so changes below the watched key are reported.
            RegistryHandler.SetStringValue(_key + @"\sub", "b", "2");
            Thread.Sleep(2500);
            Assert.Equal(1, raised);

            monitor.Stop();
            RegistryHandler.SetStringValue(_key, "a", "3");
            Thread.Sleep(1500);
            Assert.Equal(1, raised);
        }
    }

    internal static class ArrayExtensions
    {
        /// <summary>
        /// Sorts in place with ordinal comparison and returns the same array, so the caller's array
        /// is reordered too; ordinal order puts "number" before "text".
        /// </summary>
        public static string[] OrderBy(this string[] values)
        {
            Array.Sort(values, StringComparer.Ordinal);
            return values;
        }
    }
}

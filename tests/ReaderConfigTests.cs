/*
 * Checks the reader XML round trip and the sign-in rule for reader configuration; each test
 * changes shared state, the config file or Globe.IsLoginSuccess, and puts it back.
 */
using DorsaLor.Model;
using DorsaLor.Util;
using DorsaLor.ViewModel;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace DorsaLor.Tests
{
    public class ReaderConfigTests
    {
        [Fact]
        public void Readers_are_saved_and_loaded_back_with_their_frequencies()
        {
            // Deleting first makes the load see no file, whatever an earlier run left.
            File.Delete(XMLHandler.ReaderConfigFile);
            Assert.Empty(XMLHandler.LoadReaderConfig());

            // Selected frequencies are stored as joined Reader_ items, the form the reader dialog
            // searches with Contains.
            XMLHandler.SaveReaderConfig(new List<VM_Reader>
            {
                new VM_Reader { ReaderName = "10", ReaderIP = "127.0.0.10", ReaderSelectedFREQ = "Reader_1Reader_3" },
                new VM_Reader { ReaderName = "11", ReaderIP = "127.0.0.11", ReaderSelectedFREQ = "Reader_2" }
            });
            Assert.Equal(new[] { "10 127.0.0.10 Reader_1Reader_3", "11 127.0.0.11 Reader_2" },
                XMLHandler.LoadReaderConfig().Select(r => r.ReaderName + " " + r.ReaderIP + " " + r.ReaderSelectedFREQ));
            File.Delete(XMLHandler.ReaderConfigFile);
        }

        [Fact]
        public void Reader_config_is_allowed_only_after_sign_in()
        {
            try
            {
                Globe.IsLoginSuccess = false;
                Assert.False(PermissionUtil.HasBaseActionPermission(PAction.ReaderConfig));
                Globe.IsLoginSuccess = true;
                Assert.True(PermissionUtil.HasBaseActionPermission(PAction.ReaderConfig));
            }
            finally
            {
                // Reset so later tests start signed out.
                Globe.IsLoginSuccess = false;
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Autofac;
using Microsoft.Win32;
using NorteNor.OBVIZA;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// A plug-in is registered with PluginRegistrar and loaded by RegisterPlugins from a signed
    /// copy of this test assembly, whose module adds one extension. The test certificate is trusted
    /// in the user's Trusted Publishers store while a test runs.
    /// </summary>
    public class PluginLoadingTests : IDisposable
    {
        private const string ExtensionId = "7D3C1B2A-0000-4000-8000-00000000A001";

        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly string registryKey = $@"SOFTWARE\NorteNor\DPPT\Plugins\Tests{Guid.NewGuid():N}";

        public PluginLoadingTests()
        {
            Directory.CreateDirectory(folder);
        }

        private X509Certificate2 trustedPublisher;

        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(registryKey, false);
            Directory.Delete(folder, true);
            if (trustedPublisher != null) TestCertificate.TrustedPublishers(store => store.Remove(trustedPublisher));
        }

        /// <summary>Writes TestPlugin.dll (signed by a trusted publisher, by another, or not at all) and its configuration, and registers it.</summary>
        private string Install(bool sign, bool trust, string moduleType = null)
        {
            var plugin = Path.Combine(folder, "TestPlugin.dll");
            File.Copy(typeof(PluginLoadingTests).Assembly.Location, plugin);
            if (sign)
            {
                var key = new RSACryptoServiceProvider(2048);
                var certificate = TestCertificate.SelfSigned("Plug-in Test", key);
                TestCertificate.SignAuthenticode(plugin, key, certificate);
                if (trust) TestCertificate.TrustedPublishers(store => store.Add(trustedPublisher = new X509Certificate2(certificate)));
            }

            var configuration = Path.Combine(folder, "TestPlugin.json");
            File.WriteAllText(configuration, "{ \"defaultAssembly\": \"TestPlugin\", \"modules\": [ { \"type\": \"" + (moduleType ?? typeof(TestModule).FullName) + "\", \"parameters\": { \"mode\": \"console\" } } ] }");
            PluginRegistrar.AddConfigurationFile(registryKey, "TestPlugin", configuration);
            return plugin;
        }

        private IEnumerable<Lazy<IExtension, CredentialExtensionMetadata>> Load()
        {
            var builder = new ContainerBuilder();
            builder.RegisterPlugins(registryKey);
            return builder.Build().Resolve<IEnumerable<Lazy<IExtension, CredentialExtensionMetadata>>>();
        }

        [Fact]
        public void RegisteredSignedPluginModuleIsLoadedAndItsExtensionResolves()
        {
            Install(true, true);

            var extension = Assert.Single(Load());

            Assert.Equal(ExtensionId, extension.Metadata.Id);
            Assert.Equal("console", ((TestExtension)extension.Value).Mode);
        }

        [Fact]
        public void ModuleNamedWithItsAssemblyIsCreatedFromTheVerifiedFile()
        {
            Install(true, true, typeof(TestModule).FullName + ", TestPlugin");

            var extension = Assert.Single(Load());

            Assert.Equal("console", ((TestExtension)extension.Value).Mode);
        }

        [Fact]
        public void PluginWhoseFileChangedAfterSigningIsNotLoaded()
        {
            var plugin = Install(true, true);
            var bytes = File.ReadAllBytes(plugin);
            bytes[bytes.Length / 3] ^= 0x01;
            File.WriteAllBytes(plugin, bytes);

            Assert.Empty(Load());
        }

        [Fact]
        public void UnsignedPluginIsNotLoaded()
        {
            Install(false, false);

            Assert.Empty(Load());
        }

        [Fact]
        public void PluginOfAPublisherNotTrustedIsNotLoaded()
        {
            Install(true, false);

            Assert.Empty(Load());
        }

        public class TestExtension : IExtension
        {
            public string Mode { get; set; }
        }

        public class TestModule : Module
        {
            private readonly string mode;

            public TestModule(string mode)
            {
                this.mode = mode;
            }

            protected override void Load(ContainerBuilder builder)
            {
                builder.Register(p => new TestExtension { Mode = mode }).As<IExtension>()
                    .WithExtensionMetadata(ExtensionId, "F06BF41A-882D-42B5-9C30-8948F62555F3", 1);
            }
        }
    }
}

/*
 * Each test runs a provider lookup in its own AppDomain through Isolated.Run, with a basicProvider
 * app setting naming the provider, and compares the message the lookup returns; the classes
 * declared here serve as the caller's own providers.
 */
using System;
using Xunit;

namespace Backend.Tests
{
    /// <summary>The provider ConstantAPI finds as "&lt;basicProvider&gt;.APIProvider".</summary>
    public class APIProvider : ConstantAPI.IBasicAPI
    {
        public string GetMessage() { return "API of the caller"; }
    }

    /// <summary>
    /// BasicConstantAPI gets this type by the full name and assembly given in its test, so its
    /// message shows that the configured type was the one created.
    /// </summary>
    public class CallerProvider : BasicConstantAPI.ServiceProviderBase
    {
        public override string GetMessage() { return "provider of the caller"; }
    }

    public class ProviderTests
    {
        [Fact]
        public void SimpleProviderCreatesTheConfiguredProvider()
        {
            Assert.Equal("선택된 프로바이더 : BasicProviderOne", Isolated.Run(
                Isolated.AppSetting("BasicProviderOne.ServiceProvider, BasicProviderOne"), () => SimpleProvider.SomeService.GetMessage()));
            Assert.Equal("선택된 프로바이더 : BasicProviderTwo", Isolated.Run(
                Isolated.AppSetting("BasicProviderTwo.ServiceProvider, BasicProviderTwo"), () => SimpleProvider.SomeService.GetMessage()));
            // The type name and the assembly don't match here, so the lookup is expected to fail
            // with a TypeLoadException or a type derived from it, as ThrowsAny allows.
            Assert.ThrowsAny<TypeLoadException>(() => Isolated.Run(
                Isolated.AppSetting("BasicProviderThree.ServiceProvider, BasicProviderOne"), () => SimpleProvider.SomeService.GetMessage()));
        }

        [Fact]
        public void ConstantAPILoadsTheNamedAssembly()
        {
            Assert.Equal("API of the caller", Isolated.Run(
                Isolated.AppSetting("Backend.Tests"), () => ConstantAPI.BasicAPI.GetMessage()));
        }

        [Fact]
        public void BasicConstantAPICreatesTheNamedType()
        {
            Assert.Equal("provider of the caller", Isolated.Run(
                Isolated.AppSetting("Backend.Tests.CallerProvider, Backend.Tests"), () => BasicConstantAPI.SomeService.GetMessage()));
        }

        [Fact]
        public void ExternalClassGivesItsMessage()
        {
            Assert.Equal("외부 어셈블리의 클래스입니다.", new SimpleLibrary.ExternalClass().GetMessage());
        }
    }
}

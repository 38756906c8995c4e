/*
 * Overrides the base provider's message with fixed Korean text naming BasicProviderTwo as the
 * selected provider.
 */
namespace BasicProviderTwo
{
    public class ServiceProvider : SimpleProvider.ServiceProviderBase
    {
        public override string GetMessage()
        {
            return "선택된 프로바이더 : BasicProviderTwo";
        }
    }
}

/*
 * Concrete provider overriding the base message to report, in Korean, that BasicProviderOne was
 * selected.
 */
using SimpleProvider;

namespace BasicProviderOne
{
    public class ServiceProvider : ServiceProviderBase
    {
        public override string GetMessage()
        {
            return "선택된 프로바이더 : BasicProviderOne";
        }
    }
}

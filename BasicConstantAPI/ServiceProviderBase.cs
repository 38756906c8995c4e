/*
 * Base type the configured provider must derive from to supply its message.
 */
namespace BasicConstantAPI{
    public abstract class ServiceProviderBase{
        public abstract string GetMessage();
    }
}

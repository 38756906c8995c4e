/*
 * Builds a new configured provider on every call and returns its message.
 */
namespace BasicConstantAPI{
    public class SomeService{
        public static string GetMessage(){
            var provider = ProviderFactory.Create();
            return provider.GetMessage();
        }
    }
}

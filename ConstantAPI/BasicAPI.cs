namespace ConstantAPI
{
    /// <summary>
    /// This class calls the provider created by the factory.
    /// </summary>
    public class BasicAPI
    {
        public static string GetMessage()
        {
            // A new provider instance is created on every call, so nothing is cached between
            // calls.
            IBasicAPI provider = DALFactory.Create();
            return provider.GetMessage();
        }

    }

    /// <summary>
    /// This interface is implemented by basic API providers.
    /// </summary>
    public interface IBasicAPI
    {
        string GetMessage();
    }
}

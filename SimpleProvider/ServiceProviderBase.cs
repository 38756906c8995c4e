namespace SimpleProvider
{
   /// <summary>
   /// Concrete providers are created by type name from configuration.
   /// </summary>
   public abstract class ServiceProviderBase {
      // The single method provided by the provider
      public abstract string GetMessage();
   }
}

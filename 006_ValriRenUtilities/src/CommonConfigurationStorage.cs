namespace ValriRen.Utilities
{
   using System.Windows.Forms;

   /// <summary>
   /// Identical same as ConfigurationStorage.
   /// </summary>
   public class CommonConfigurationStorage : ConfigurationStorage
   {
      /// <summary>
      /// Constructor
      /// </summary>
      public CommonConfigurationStorage():base()
      {
      }
   }
}

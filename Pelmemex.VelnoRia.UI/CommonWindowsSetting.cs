/*
 * Declares an empty internal class that has only a parameterless constructor.
 */
namespace Pelmemex.VelnoRia.UI
{
   class CommonWindowsSetting
   {
      public CommonWindowsSetting()
      {
      }
   }
}

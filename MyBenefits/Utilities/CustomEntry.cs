/*
 * An Entry subclass that adds no members or behaviour of its own.
 */
using Xamarin.Forms;

namespace MyBenefits.Utilities
{
   public class CustomEntry : Entry
    {
        public CustomEntry()
        {

        }
    }
}

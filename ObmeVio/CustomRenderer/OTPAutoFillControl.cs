/*
 * Empty Entry subclasses; they add nothing but distinct types.
 */
using Xamarin.Forms;

namespace ObmeVio.CustomRenderer
{
    public class OTPAutoFillControl : Entry
    {
       
    }
    public class otppassword : Entry
    {

    }
}

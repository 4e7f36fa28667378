/*
 * Binds SingletonBase to DialogService; the private constructor blocks direct construction.
 */
using SelneTro.Common.Base;
namespace WelteTra.DialogViews
{
    public class DailogServiceSingleton : SingletonBase<DialogService>
    {
        private DailogServiceSingleton() { }
    }
}

/*
 * Internal contract for types that can drop their message subscriptions.
 */
namespace LanveTro.App.Helpers
{
    interface IMessagingCenterUnsubscribe
    {
        void Unsubscribe();
    }
}

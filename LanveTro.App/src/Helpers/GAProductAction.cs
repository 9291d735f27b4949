namespace LanveTro.App.Helpers
{
    // Purposes of the Enhanced Ecommerce Product Action Data
    public enum GAProductAction
    {
        // To report ADDs, include products in your add hit. These products and their associated action data and
        // action-field data will be added to the current Shopping Cart.
        ACTION_ADD = 1,

        // to track Checkout steps, with potential Shipping and Payment information.
        ACTION_CHECKOUT = 2,

        // to report ClickActions,include these products in a click hit. Use the optional actionDatas and actionField to indicate that this click was part of a Product Link List.
        ACTION_CLICK = 3,

        // to track Product page views on product details page. 
        ACTION_DETAIL = 4,

        // to report PURCHASE Actions, include products in a checkout hit. Use the actionFields to supply step 2 and the
        // transaction id, the transaction total/revenue and any coupon code.
        ACTION_PURCHASE = 5,

        // to report REFUND (Order Cancellation) Actions, include the product(s) in a checkout hit. Use actionFields to specify the transaction id of the order being refunded.
        ACTION_REFUND = 6,

        // to report REMOVE Actions, include products in your removeFromCart hit. These products and their associated action data and
        // action-field data will be removed from the current Shopping Cart.
        ACTION_REMOVE = 7
    }

}

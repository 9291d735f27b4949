/*
 * The order being put together: its lines, which start as an empty list, plus e-mail address,
 * references, delivery address code and delivery date.
 */
using System;
using System.Collections.Generic;

namespace LanveTro.App.Model
{
    public class ShoppingCart
    {
        public List<ShoppingCartItem> ShoppingCartItems { get; set; } = new List<ShoppingCartItem>();
        public string EmailAddress { get; set; }
        public string OrderReference { get; set; }
        public string OrderExtraReference { get; set; }
        public string DeliveryAddressCode { get; set; }
        public DateTime DeliveryDate { get; set; }
    }
}

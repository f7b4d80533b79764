namespace AlvoLio.Purchase
{
    /// <summary>
    /// Plain holder of Store product fields, all strings; nothing is validated or derived, and the
    /// price is already formatted text.
    /// </summary>
    public class ProductItem
    {
        /// <summary>
        /// 产品ID。
        /// </summary>
        private string storeId;

        /// <summary>
        /// 产品标题。
        /// </summary>
        private string title;

        /// <summary>
        /// 产品种类。
        /// </summary>
        private string productKind;

        /// <summary>
        /// 订单号。
        /// </summary>
        private string offerToken;

        /// <summary>
        /// 产品价格。
        /// </summary>
        private string formattedPrice;

        /// <summary>
        /// 产品ID。
        /// </summary>
        public string StoreId
        {
            get { return storeId; }
            set { storeId = value; }
        }

        /// <summary>
        /// 产品标题。
        /// </summary>
        public string Title
        {
            get { return title; }
            set { title = value; }
        }

        /// <summary>
        /// 产品种类。
        /// </summary>
        public string ProductKind
        {
            get { return productKind; }
            set { productKind = value; }
        }

        /// <summary>
        /// 订单号。
        /// </summary>
        public string OfferToken
        {
            get { return offerToken; }
            set { offerToken = value; }
        }

        /// <summary>
        /// 产品价格
        /// </summary>
        public string FormattedPrice
        {
            get { return formattedPrice; }
            set { formattedPrice = value; }
        }
    }
}

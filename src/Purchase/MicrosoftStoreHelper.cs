/*
 * Talks to the Windows Store about this app's durable add-ons through one lazily built shared
 * instance. Each call gets the default StoreContext, ties it to a window handle through the COM
 * IInitializeWithWindow interface, and then blocks on the async Store call. LoadStoreProducts
 * fills the shared product list, RequestPurchase records a bought product through
 * Premium.SaveMicrosoftStoreCredentials, and RestorePurchases walks the associated products
 * through RequestPurchase. Errors are logged and turned into the last loaded list or NotPurchased
 * rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using AlvoLio.Debug;
using AlvoLio.Entity;
using AlvoLio.Helper;
using Windows.Services.Store;

namespace AlvoLio.Purchase
{
    /// <summary>
    /// Microsoft Store 帮助。
    /// </summary>
    public class MicrosoftStoreHelper
    {
        /// <summary>
        /// 实例。
        /// </summary>
        private static readonly Lazy<MicrosoftStoreHelper> Instance = new Lazy<MicrosoftStoreHelper>(() =>
        {
            // Lazy<T> in its default mode runs this factory once, even when several threads call
            // GetInstance at the same time.
            return new MicrosoftStoreHelper();
        });

        /// <summary>
        /// 产品列表。
        /// </summary>
        private readonly List<StoreProduct> productList = new List<StoreProduct>();

        /// <summary>
        /// 构造方法。
        /// </summary>
        private MicrosoftStoreHelper()
        {

        }

        /// <summary>
        /// Returns the same list object the loader fills, so a caller holding it sees later clears
        /// and reloads.
        /// </summary>
        public List<StoreProduct> ProductList
        {
            get { return productList; }
        }

        /// <summary>
        /// 预载产品。
        /// </summary>
        public void Preload()
        {
            // Only logs each description; the products themselves stay in productList for
            // ProductList.
            var storeProducts = LoadStoreProducts();
            foreach (var storeProduct in storeProducts)
            {
                Logs.Print(storeProduct.Description);
            }
        }

        /// <summary>
        /// 载入所有产品。
        /// </summary>
        public List<StoreProduct> LoadStoreProducts()
        {
            try
            {
                var storeContext = StoreContext.GetDefault();
                ((IInitializeWithWindow)(object)storeContext).Initialize(Process.GetCurrentProcess().MainWindowHandle);

                // The Store query filters by kind string, and only Durable add-ons are asked for.
                string[] productKinds = { "Durable" };

                // AsTask().Result blocks the calling thread until the Store answers; a failed task
                // surfaces here as an AggregateException, which the catch below logs.
                var queryResult = storeContext.GetAssociatedStoreProductsAsync(productKinds).AsTask().Result;

                // The list is replaced only after a clean query; after an error the earlier
                // contents are kept and returned.
                if (queryResult.ExtendedError == null)
                {
                    productList.Clear();
                    foreach (var product in queryResult.Products.Values)
                    {
                        productList.Add(product);
                    }
                }
            }
            catch (Exception e)
            {
                Logs.Print(e);
            }
            return productList;
        }

        /// <summary>
        /// 请求购买产品。
        /// </summary>
        /// <param name="windowHandle"></param>
        /// <param name="storeProduct"></param>
        public StorePurchaseStatus RequestPurchase(IntPtr windowHandle, StoreProduct storeProduct)
        {
            try
            {
                var storeContext = StoreContext.GetDefault();
                ((IInitializeWithWindow)(object)storeContext).Initialize(windowHandle);

                var payResult = storeContext.RequestPurchaseAsync(storeProduct.StoreId).AsTask().Result;
                if (payResult.ExtendedError == null)
                {
                    // A new purchase and an earlier one are both reported as AlreadyPurchased
                    // after ExtendedJsonData is saved; Premium.IsPurchased later reads ProductId
                    // and ProductKind from that saved JSON.
                    if (payResult.Status == StorePurchaseStatus.AlreadyPurchased || payResult.Status == StorePurchaseStatus.Succeeded)
                    {
                        Premium.SaveMicrosoftStoreCredentials(storeProduct.ExtendedJsonData);

                        return StorePurchaseStatus.AlreadyPurchased;
                    }
                }
            }
            catch (Exception e)
            {
                Logs.Print(e);
            }
            // Reached on any exception and on every other status, such as NotPurchased or
            // NetworkError.
            return StorePurchaseStatus.NotPurchased;
        }

        /// <summary>
        /// 请求恢复交易。
        /// </summary>
        /// <param name="windowHandle"></param>
        public StorePurchaseStatus RestorePurchases(IntPtr windowHandle)
        {
            try
            {
                var storeContext = StoreContext.GetDefault();
                ((IInitializeWithWindow)(object)storeContext).Initialize(Process.GetCurrentProcess().MainWindowHandle);

                string[] productKinds = { "Durable" };

                var queryResult = storeContext.GetAssociatedStoreProductsAsync(productKinds).AsTask().Result;

                if (queryResult.ExtendedError == null)
                {
                    // Products are tried in dictionary order, and the loop stops at the first one
                    // reported purchased, so at most one product's credentials are saved per call.
                    foreach (var product in queryResult.Products.Values)
                    {
                        var status = RequestPurchase(windowHandle, product);
                        if (status == StorePurchaseStatus.AlreadyPurchased || status == StorePurchaseStatus.Succeeded)
                        {
                            return StorePurchaseStatus.AlreadyPurchased;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logs.Print(e);
            }
            return StorePurchaseStatus.NotPurchased;
        }

        /// <summary>
        /// 获取实例。
        /// </summary>
        /// <returns></returns>
        public static MicrosoftStoreHelper GetInstance()
        {
            return Instance.Value;
        }

        /// <summary>
        /// Initializes an object with its owner window.
        /// </summary>
        [ComImport]
        [Guid("3E68D4BD-7135-4D10-8018-9FB6D9F33FA1")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IInitializeWithWindow
        {
            /// <summary>
            /// Sets the owner window.
            /// </summary>
            void Initialize([In] IntPtr hwnd);
        }
    }
}

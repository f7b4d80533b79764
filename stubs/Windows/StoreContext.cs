// Stand-in for the Windows Runtime's Windows.Services.Store (Microsoft.Windows.SDK.Contracts is
// not served here), as Purchase/MicrosoftStoreHelper and Windows/PremiumWindow call it. There is
// no store here: the context lists the products it is given (StoreContext.Products, empty unless a
// test adds some), owns none of them and answers every purchase NotPurchased.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Newtonsoft.Json.Linq;
using Windows.Foundation;

namespace Windows.Services.Store
{
    public enum StorePurchaseStatus
    {
        Succeeded,
        AlreadyPurchased,
        NotPurchased
    }

    public sealed class StorePrice
    {
        internal StorePrice(string formattedPrice)
        {
            FormattedPrice = formattedPrice;
        }

        public string FormattedPrice { get; }
    }

    public sealed class StoreProduct
    {
        public StoreProduct(string storeId, string productKind, string title, string description, string formattedPrice)
        {
            StoreId = storeId;
            ProductKind = productKind;
            Title = title;
            Description = description;
            Price = new StorePrice(formattedPrice);
        }

        public string StoreId { get; }

        public string ProductKind { get; }

        public string Title { get; }

        public string Description { get; }

        public StorePrice Price { get; }

        public string ExtendedJsonData
        {
            get
            {
                return new JObject { ["ProductId"] = StoreId, ["ProductKind"] = ProductKind }.ToString();
            }
        }
    }

    public sealed class StoreProductQueryResult
    {
        internal StoreProductQueryResult(IReadOnlyDictionary<string, StoreProduct> products)
        {
            Products = products;
        }

        public IReadOnlyDictionary<string, StoreProduct> Products { get; }

        public Exception ExtendedError => null;
    }

    public sealed class StorePurchaseResult
    {
        internal StorePurchaseResult(StorePurchaseStatus status)
        {
            Status = status;
        }

        public StorePurchaseStatus Status { get; }

        public Exception ExtendedError => null;
    }

    public sealed class StoreContext : MarshalByRefObject
    {
        private StoreContext()
        {
        }

        /// <summary>
        /// The products this store lists.
        /// </summary>
        public static List<StoreProduct> Products { get; } = new List<StoreProduct>();

        /// <summary>
        /// The Windows Runtime context also answers the COM interface IInitializeWithWindow, which
        /// the callers reach by a cast; a managed object answers such a cast only through a proxy.
        /// </summary>
        public static StoreContext GetDefault()
        {
            return (StoreContext)new WindowInitializedProxy(new StoreContext()).GetTransparentProxy();
        }

        public IAsyncOperation<StoreProductQueryResult> GetAssociatedStoreProductsAsync(IEnumerable<string> productKinds)
        {
            return new AsyncOperation<StoreProductQueryResult>(() => new StoreProductQueryResult(
                Products.Where(product => productKinds.Contains(product.ProductKind)).ToDictionary(product => product.StoreId)));
        }

        public IAsyncOperation<StorePurchaseResult> RequestPurchaseAsync(string storeId)
        {
            return new AsyncOperation<StorePurchaseResult>(() => new StorePurchaseResult(StorePurchaseStatus.NotPurchased));
        }

        /// <summary>
        /// Passes calls on to the context and takes IInitializeWithWindow.Initialize (the owner
        /// window of the store's dialogs, which never show here).
        /// </summary>
        private sealed class WindowInitializedProxy : RealProxy, IRemotingTypeInfo
        {
            private static readonly Guid InitializeWithWindow = new Guid("3E68D4BD-7135-4D10-8018-9FB6D9F33FA1");

            private readonly StoreContext context;

            internal WindowInitializedProxy(StoreContext context) : base(typeof(StoreContext))
            {
                this.context = context;
            }

            public string TypeName { get; set; }

            public bool CanCastTo(Type fromType, object o)
            {
                return fromType.IsInstanceOfType(context) || fromType.GUID == InitializeWithWindow;
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                if (call.MethodBase.DeclaringType.GUID == InitializeWithWindow)
                {
                    return new ReturnMessage(null, null, 0, call.LogicalCallContext, call);
                }

                try
                {
                    return new ReturnMessage(call.MethodBase.Invoke(context, call.Args), null, 0, call.LogicalCallContext, call);
                }
                catch (TargetInvocationException e)
                {
                    return new ReturnMessage(e.InnerException, call);
                }
            }
        }
    }
}

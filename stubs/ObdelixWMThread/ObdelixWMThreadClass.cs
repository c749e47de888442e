// Stand-in for the licence component ObdelixWMThread (the vendor's licensing library, which can't be
// had here). It always refuses: not registered, not activated, no trial days left, and every key and
// activation fails.
namespace ObdelixWMThread
{
    public class ObdelixWMThreadClass
    {
        private string protectionKey;
        private string productCode;

        /// <summary>Binds the component to a product: its protection key and product code.</summary>
        public void Method1(string protectionKey, string productCode)
        {
            this.protectionKey = protectionKey;
            this.productCode = productCode;
        }

        /// <summary>Activates the product online; refused.</summary>
        public bool Method2(string productName, string helpFile, string hostName)
        {
            return false;
        }

        /// <summary>Releases the product binding.</summary>
        public void Method3()
        {
            protectionKey = null;
            productCode = null;
        }

        /// <summary>Registers the product with a key; every key is refused.</summary>
        public bool Method4(string key)
        {
            return false;
        }

        /// <summary>Registered.</summary>
        public bool Property3 { get { return false; } }

        /// <summary>Activated.</summary>
        public bool Property4 { get { return false; } }

        /// <summary>Trial days left.</summary>
        public int Property7 { get { return 0; } }
    }
}

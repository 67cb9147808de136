// Stand-in for Unity IAP's Product, ProductDefinition, ProductMetadata and ProductCollection
// (UnityEngine.Purchasing): the store's products, each with its id; the stand-in store gives no price
// (localizedPriceString is empty) and no receipt.
namespace UnityEngine.Purchasing
{
    public class Product
    {
        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
            metadata = new ProductMetadata();
        }

        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }
        public bool availableToPurchase { get { return true; } }

        /// <summary>The receipt of the last paid purchase: null, unless a test had the store pay.</summary>
        public string receipt { get; internal set; }
    }

    public class ProductDefinition
    {
        internal ProductDefinition(string id)
        {
            this.id = id;
        }

        public string id { get; private set; }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get { return string.Empty; } }
    }

    public class ProductCollection
    {
        internal ProductCollection(Product[] products)
        {
            all = products;
        }

        public Product[] all { get; private set; }

        public Product WithID(string id)
        {
            foreach (Product product in all)
                if (product.definition.id == id)
                    return product;
            return null;
        }
    }
}

// Stand-in for Unity IAP's Product, ProductDefinition, ProductMetadata and ProductCollection
// (UnityEngine.Purchasing): the store's products, each with its id; the stand-in store gives no price
// (localizedPriceString is empty) and no receipt.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public class Product
    {
        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
            metadata = new ProductMetadata();
            availableToPurchase = true;
        }

        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }
        public bool availableToPurchase { get; private set; }

        /// <summary>The store's receipt of the last purchase; null, as the stand-in store sells nothing.</summary>
        public string receipt { get; internal set; }
    }

    public class ProductDefinition
    {
        internal ProductDefinition(string id, ProductType type)
        {
            this.id = id;
            this.type = type;
        }

        public string id { get; private set; }
        public ProductType type { get; private set; }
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

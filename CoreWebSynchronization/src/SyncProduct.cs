/*
 * Holds a product's id, location and principal, and treats two instances as the same product
 * whenever their ids match.
 */
using System.Security.Principal;

namespace CoreWebSynchronization
{
    public class SyncProduct
    {
        /// <summary>
        /// Set only in the constructor, so the hash code stays stable while the object sits in a
        /// set or dictionary.
        /// </summary>
        private readonly int _productId;

        public int ProductId
        {
            get { return _productId; }
        }

        public string Location { get; set; }

        public IPrincipal Principal { get; set; }

        public SyncProduct(int productId, string location, IPrincipal principal)
        {
            _productId = productId;
            Location = location;
            Principal = principal;
        }

        /// <summary>
        /// Location and Principal are ignored here, so two products with id 3 but different
        /// locations compare as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var equalObj = obj as SyncProduct;
            if (equalObj == null)
            {
                return false;
            }
            return equalObj.ProductId == ProductId;
        }

        public override int GetHashCode()
        {
            return ProductId.GetHashCode();
        }
    }
}

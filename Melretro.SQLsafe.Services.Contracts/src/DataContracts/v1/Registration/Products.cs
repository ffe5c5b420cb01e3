/*
 * A List<Product> serialized as a collection; the second constructor copies the given sequence,
 * which must not be null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Registration
{
    [CollectionDataContract]
    public class Products : List<Product>
    {
        public Products()
        {
        }

        public Products(IEnumerable<Product> products) : base(products)
        {
        }
    }
}

/*
 * Catalog entry for a transmitter product, with nested sub-categories that each list further
 * product ids. Its lookups match an app id against ActiveApps and a manufacturer id against
 * ManufactureId. A product id matches the entry's own ProductId or any sub-category's list.
 */
using System;
using System.Linq;

namespace MineTra.Transmitters
{
    public class TransmitterMetadataSubCategory
	{
        public string   Name 
        { 
            get; 
            set; 
        }
        public string Link
        {
            get;
            set;
        }
        public string Image
        {
            get;
            set;
        }
        public string[] ProductIds
        {
            get;
            set;
        }
	}
    public class TransmitterMetadata
    {
        public string Id
        {
            get;
            set;
        }
        public string ManufactureId
        {
            get;
            set;
        }
        public string ProductId
        {
            get;
            set;
        }
        public string Name
        {
            get;
            set;
        }
        public string Image
        {
            get;
            set;
        }
        public string TransmitterType
        {
            get;
            set;
        }
        public string[] ActiveApps
        {
            get;
            set;
        }
        public bool IsCreatable
        {
            get;
            set;
        }
        public int Priority
        {
            get;
            set;
        }
        public TransmitterMetadataSubCategory[] SubCategories
        {
            get;
            set;
        }

        public bool IsActiveForApp(string appId)
        {
            // Enumerable.Contains throws when ActiveApps is null; the match uses exact string
            // equality.
            return ActiveApps.Contains(appId);
        }

        public TransmitterMetadataSubCategory GetSubCategoryByProductId(string productId)
        {
            // Sub-categories are searched in array order, and the first one that lists the id
            // wins; no match returns null. A null SubCategories array, or a sub-category whose
            // ProductIds is null, throws.
            foreach (TransmitterMetadataSubCategory subCategory in SubCategories)
            {
                if (subCategory.ProductIds.Contains(productId))
                {
                    return subCategory;
                }
            }

            return null;
        }

        public bool IsCompatibleManufactureId(string manufactureId)
        {
            // String == is an ordinal, case-sensitive comparison, and two nulls count as equal.
            return manufactureId == ManufactureId;
        }

        public bool IsCompatibleProductId(string productId)
        {
            // The entry's own ProductId is checked first, so SubCategories is read only when that
            // check fails. The loop then searches the same way as GetSubCategoryByProductId but
            // returns a bool.
            if (productId == ProductId)
            {
                return true;
            }

            foreach (TransmitterMetadataSubCategory subCategory in SubCategories)
            {
                if (subCategory.ProductIds.Contains(productId))
                {
                    return true;
                }
            }

            return false;
        }
    }
}

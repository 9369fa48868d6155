namespace FrameWork.Versions.Base.CLR
{
    /// <summary>
    /// The products that carry a product id; each Desc_Attr gives the id.
    /// </summary>
    public enum ProductType
    {
        [Desc_Attr("47")]
        VirtualSetEditor,
    }

    public class ProductConfig
    {
        public ProductConfig(string productId)
        {
            ProductID = productId;
        }

        public string ProductID { get; private set; }
    }

    public static class ProductConfigRetriever
    {
        public static ProductConfig GetProductConfig(ProductType type)
        {
            return new ProductConfig(Desc_Attr.TextOf(type));
        }
    }
}

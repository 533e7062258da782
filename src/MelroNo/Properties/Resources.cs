/*
 * Reads named resources through one shared ResourceManager for the MelroNo.Properties.Resources
 * base name. The cancel property returns null if that entry is missing.
 */
namespace MelroNo.Properties
{
    /// <summary>
    /// 按名称读取 Resources.resx 中的资源
    /// </summary>
    internal class Resources
    {
        private static System.Resources.ResourceManager resourceMan = new System.Resources.ResourceManager("MelroNo.Properties.Resources", typeof(Resources).Assembly);

        internal static System.Drawing.Bitmap cancel
        {
            get
            {
                return (System.Drawing.Bitmap)resourceMan.GetObject("cancel");
            }
        }
    }
}

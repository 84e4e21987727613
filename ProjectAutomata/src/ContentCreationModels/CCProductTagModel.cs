/*
 * Sets a product tag's onlyImplicit flag and resolves its implied tag names into an array of
 * ProductTag assets.
 */
using System.Linq;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(entityType = typeof(ProductTag))]
    public class CCProductTagModel : CCSingleSOModel<ProductTag>
    {
        public bool onlyImplicit = false;
        public string[] impliedTags;

        public override void LoadData()
        {
            this.obj.impliedTags = ContentCreationUtil.ResolveGameDataAssets<ProductTag>(this.impliedTags).ToArray();
            this.obj.onlyImplicit = this.onlyImplicit;
        }
    }
}

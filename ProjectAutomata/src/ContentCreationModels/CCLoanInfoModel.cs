/*
 * Copies a loan offer's type, terms and title onto a LoanInfo object and resolves its icon name to
 * an SVG asset.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SVGImporter;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(entityType = typeof(LoanInfo))]
    public class CCLoanInfoModel : CCSingleSOModel<LoanInfo>
    {
        /// <summary>
        /// StringEnumConverter lets the JSON give the loan type by its enum name rather than its
        /// number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public LoanType type;
        
        /// <summary>
        /// The alias names the LoanInfo field this value is copied into; svgIcon likewise lands in
        /// icon.
        /// </summary>
        [CCMValidationFieldAlias("title")]
        public string   displayName;
        
        [CCMValidationFieldAlias("icon")]
        public string   svgIcon;
        
        public float    amount;
        public float    apr;
        public int duration;
        public int firstPaymentAfter;

        public override void LoadData()
        {
            obj.type              = this.type;
            obj.title             = this.displayName;
            obj.icon              = ContentCreationUtil.ResolveAsset<SVGAsset>(this.svgIcon);
            obj.amount            = this.amount;
            obj.apr               = this.apr;
            obj.duration          = this.duration;
            obj.firstPaymentAfter = this.firstPaymentAfter;
        }
    }
}

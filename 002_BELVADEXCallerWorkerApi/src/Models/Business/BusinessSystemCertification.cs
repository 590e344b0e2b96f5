/*
 * Flattens one merchant attestation into the name, picture name and description of its attestation
 * type. Image carries the raw picture name, with no path prefix added as the photo models do.
 */
using DomainModel.Aggregate;
using System.Web;

namespace BELVADEX.Caller.WorkerApi.Models.Business
{
    public class BusinessSystemCertification
    {
        public BusinessSystemCertification()
        { }

        public BusinessSystemCertification(MerchantAttestation attestation)
        {
            Name = attestation.AttestationType.Name;
            Image = attestation.AttestationType.PictrueName;
            Description = attestation.AttestationType.Describe;
        }


        public string Name { get; set; }
        public string Description { get; set; }
        public string Image { get; set; }     
    }
}

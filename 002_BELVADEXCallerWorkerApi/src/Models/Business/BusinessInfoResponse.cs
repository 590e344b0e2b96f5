/*
 * Turns a merchant read model into a response where nearly every value is a string. Counts and ids
 * go through ToString, flags become "1" or "0", and rank fractions become whole percentages.
 * BusinessInfoResponse only wraps one mBusiness. The mapping constructor of mBusiness builds the
 * photo list from two picture collections, the certification list through
 * BusinessSystemCertification and the service summary through BusinessService, so those types
 * decide how their parts look.
 */
using Queries;
using System.Collections.Generic;
using System.Web;

namespace BELVADEX.Caller.WorkerApi.Models.Business
{
    /// <summary>
    /// Business is never null right after construction, but it holds no data until it is filled.
    /// </summary>
    public class BusinessInfoResponse
    {
        public BusinessInfoResponse()
        {
            Business = new mBusiness();
        }

        public mBusiness Business { get; set; }
    }

    public class mBusiness
    {
        public mBusiness ()
        { }

        /// <summary>
        /// Copies the merchant field by field. A null merchantInfo returns at once and leaves every
        /// property null, including Photos, SystemCertification and Services. Distance, TexId and
        /// LicenseId are never assigned here and stay null unless set after construction.
        /// </summary>
        public mBusiness (MerchantInfo merchantInfo)
        {
            if (merchantInfo == null)
                return;
            Address = merchantInfo.Address;
            Area = merchantInfo.Area;
            // Formats as a four-digit year, two-digit month and two-digit day, each followed by
            // its Chinese unit character.
            EstablishedTime = merchantInfo.EstablishedTime.ToString("yyyy年MM月dd日");
            FavoriteCount = merchantInfo.FavoriteCount.ToString();
            Grade = merchantInfo.Grade.ToString();
            // Scales a fraction to a whole percentage by truncation: a GradeRank of 0.856 gives
            // 85.6, which the cast cuts to 85 and sends as "85". OrderRank and PhoneRank follow
            // the same rule.
            GradeRank = ((int)(merchantInfo.GradeRank * 100)).ToString();
            Id = merchantInfo.Id.ToString();
            Intro = merchantInfo.Intro;
            IsFavorite = merchantInfo.IsFavorite ? "1" : "0";
            IsPraise = merchantInfo.IsPraise ? "1" : "0";
            Latitude = merchantInfo.Latitude;
            Longitude = merchantInfo.Longitude;
            MainBusiness = merchantInfo.MainBusiness;
            Name = merchantInfo.Name;
            Number = merchantInfo.Number;
            OrderCount = merchantInfo.OrderCount.ToString();
            OrderRank = ((int)(merchantInfo.OrderRank * 100)).ToString();
            PhoneCount = merchantInfo.PhoneCount.ToString();
            PhoneNumber = merchantInfo.PhoneNumber.ToString();
            PhoneRank = ((int)(merchantInfo.PhoneRank * 100)).ToString();
            PraiseCount = merchantInfo.PraiseCount.ToString();
            Property = merchantInfo.Property;
            Scale = merchantInfo.Scale;
            ServiceScope = merchantInfo.ServiceScope;
            ServiceTime = merchantInfo.ServiceTime;
            Signature = merchantInfo.Signature;
            StaffNumber = merchantInfo.StaffNumber.ToString();
            // The source property is CanCall, but the response exposes it as IsCall.
            IsCall = merchantInfo.CanCall ? "1" : "0";

            EvaluationCount = merchantInfo.EvaluationCount.ToString();
            Photos = new List<BusinessPhoto>();
            // Facade pictures, if any, come first in Photos. They use the head picture paths: 3x4
            // for the large image and 1x1 for the thumbnail.
            foreach (DomainModel.Aggregate.MerchantPictures item in merchantInfo.FacadePictures)
            {
                Photos.Add(new BusinessPhoto()
                {
                    HqPic = WebApiCommon.PicturePath.HeadPicturePathFor3x4 + item.Name,
                    SmallPic = WebApiCommon.PicturePath.HeadThumbnailPicturePath1x1 + item.Name
                });
            }
            // Ordinary pictures follow and are mapped by BusinessPhoto with the other-picture
            // paths. One with a blank name still adds an entry, with both URLs null.
            foreach (DomainModel.Aggregate.MerchantPictures item in merchantInfo.Pictures)
            {
                Photos.Add(new BusinessPhoto(item));
            }
            SystemCertification = new List<BusinessSystemCertification>();
            foreach (DomainModel.Aggregate.MerchantAttestation attestation in merchantInfo.BusinessSystemCertification)
            {
                SystemCertification.Add(new BusinessSystemCertification(attestation));
            }

            // A null service list gives a BusinessService with DefaultServiceId 0 and a null
            // ServiceTypeList.
            Services = new BusinessService(merchantInfo.Services);
        }

        public string IsCall { get; set; }
     

        public string Id { get; set; }

        public List <BusinessPhoto> Photos { get; set; }

        public string PhoneNumber { get; set; }

        public string Name { get; set; }

        public string Address { get; set; }

        public string Distance { get; set; }

        public string Property { get; set; }

        public string EstablishedTime { get; set; }

        public string MainBusiness { get; set; }

        public string Area { get; set; }

        public string Scale { get; set; }

        public string StaffNumber { get; set; }

        public string TexId { get; set; }

        public string LicenseId { get; set; }

        public string ServiceTime { get; set; }

        public string ServiceScope { get; set; }

        public string Intro { get; set; }

        public string PraiseCount { get; set; }

        public string IsPraise { get; set; }

        public string FavoriteCount { get; set; }

        public string IsFavorite { get; set; }

        public string OrderCount { get; set; }

        public string OrderRank { get; set; }

        public string PhoneCount { get; set; }

        public string PhoneRank { get; set; }

        public string Grade { get; set; }

        public string GradeRank { get; set; }

        public List<BusinessSystemCertification> SystemCertification { get; set; }

        public string Latitude { get; set; }

        public string Longitude { get; set; }

        public string Signature { get; set; }

        public string Number { get; set; }

        public BusinessService Services { get; set; }


        public string EvaluationCount { get; set; }



    }
}

/*
 * Stores one merchant picture name with its type, as an IPicture.
 */
using DomainModel.Contract;
using DomainModel.Enum;

namespace DomainModel.Aggregate
{
    /// <summary>
    /// 商户图片
    /// </summary>
    public class MerchantPictures : IPicture
    {
        public int Id { get; set; }

        public int MerchantId { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Lets one list hold several kinds of pictures.
        /// </summary>
        public MerchantPictureTypeEnum PictureType { get; set; }
    }
}

/*
 * Keeps one referral QR-code scene per user: the first scene found for the owner is returned, and
 * one is created when none exists.
 */
using System;
using System.Linq;
using DomainModel.Repository;

namespace DomainModel.Aggregate.QRCodeAggregate
{
    /// <summary>
    /// 推荐二维码场景
    /// </summary>
    public class TempQRCodeScene
    {
        public int Id { get; set; }

        /// <summary>二维码所有人（推荐人）</summary>
        public int OwnerId { get; set; }

        public string QRCodeUrl { get; set; }

        public DateTime CreateTime { get; set; }
    }

    /// <summary>
    /// 推荐二维码
    /// </summary>
    public static class QRCodeHelper
    {
        /// <summary>
        /// 用户的推荐二维码，没有时生成一个
        /// </summary>
        public static TempQRCodeScene GetTempQRCodeScene(User user)
        {
            // The repository is resolved from the container on every call; the `as` cast yields
            // null if the service is not an ITempQRCodeSceneRepository.
            var repository = BELVADEX.Caller.DI.Ioc.Kernel.GetService(typeof(ITempQRCodeSceneRepository)) as ITempQRCodeSceneRepository;
            var scene = repository.First(a => a.OwnerId == user.UserId);
            if (scene == null)
            {
                // The URL is the configured QRCodeUrl with a random 32-hex-digit scene value
                // appended, so each new scene gets a distinct code.
                scene = new TempQRCodeScene
                {
                    OwnerId = user.UserId,
                    QRCodeUrl = System.Configuration.ConfigurationManager.AppSettings["QRCodeUrl"] + "?scene=" + Guid.NewGuid().ToString("N"),
                    CreateTime = DateTime.Now
                };
                // The new scene is passed to the repository's Add and returned at once.
                repository.Add(scene);
            }
            return scene;
        }
    }
}

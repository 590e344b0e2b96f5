/*
 * Writes uploaded multipart parts to disk under the site's Upload folder and returns the generated
 * file names. Save groups parts by their form field name and picks a folder for each group, and
 * SaveFile writes one part and is also called directly by the worker photo methods. A file name is
 * a new Guid plus the original extension, so uploads never overwrite each other by name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Web.Hosting;
using BELVADEX.Caller.Framework.BasicEnum;

namespace BELVADEX.Caller.WorkerApi.Infrastructure
{
    /// <summary>
    /// 注册资料图片上传：按表单字段名分组保存到站点 Upload 目录（头像到 Upload/Head，其余到 Upload/Other），返回各组保存的文件名
    /// </summary>
    public static class UploadResource
    {
        /// <summary>
        /// 商户注册图片：Facade、License、Internal、MerchantCustom
        /// </summary>
        public static Dictionary<string, List<string>> PostMerchantRegisterPic(Collection<HttpContent> files, UserTypeEnum userType)
        {
            // All merchant register pictures go to Other, whatever the field name.
            return Save(files, name => "Other");
        }

        /// <summary>
        /// 工人注册图片：Head、Card、Life
        /// </summary>
        public static Dictionary<string, List<string>> PostWorkerRegisterPic(Collection<HttpContent> files, UserTypeEnum userType, string size)
        {
            // Only parts from the Head field go to Head; Card, Life and any other field go to
            // Other.
            return Save(files, name => name == "Head" ? "Head" : "Other");
        }

        private static Dictionary<string, List<string>> Save(Collection<HttpContent> files, Func<string, string> folderOf)
        {
            // A null collection gives an empty dictionary. Field names have their quotes trimmed,
            // and parts with no name are grouped under "". Grouping makes the keys unique, so
            // ToDictionary cannot hit a duplicate.
            return (files ?? new Collection<HttpContent>())
                .GroupBy(f => f.Headers.ContentDisposition?.Name?.Trim('"') ?? "")
                .ToDictionary(g => g.Key, g => g.Select(f => SaveFile(f, folderOf(g.Key))).ToList());
        }

        /// <summary>
        /// 保存一个上传文件到 Upload/{folder}，文件名为新 Guid 加原扩展名；返回文件名
        /// </summary>
        public static string SaveFile(HttpContent file, string folder)
        {
            // When MapPath yields null, the folder falls back to Upload/{folder} under the
            // application base directory.
            string directory = HostingEnvironment.MapPath("~/Upload/" + folder) ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Upload", folder);
            Directory.CreateDirectory(directory);
            // For example, "photo.jpg" becomes 32 hex digits followed by ".jpg"; a part with no
            // file name gets no extension.
            string name = Guid.NewGuid().ToString("N") + Path.GetExtension(file.Headers.ContentDisposition?.FileName?.Trim('"') ?? "");
            // The content is read by blocking on the async call, and the whole file is written at
            // once.
            File.WriteAllBytes(Path.Combine(directory, name), file.ReadAsByteArrayAsync().GetAwaiter().GetResult());
            return name;
        }
    }
}

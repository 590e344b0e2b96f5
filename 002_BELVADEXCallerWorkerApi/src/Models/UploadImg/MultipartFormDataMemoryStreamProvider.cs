/*
 * Reads a multipart/form-data request fully into memory. Each part is buffered in its own
 * MemoryStream. Once all parts are read, ExecutePostProcessingAsync sorts them: parts with a file
 * name go to FileContents, and all others are read as text into FormData under their field name.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace BELVADEX.Caller.WorkerApi.Models.UploadImg
{
    /// <summary>
    /// 在内存中读取 multipart/form-data：表单字段进 FormData，文件进 FileContents
    /// </summary>
    public class MultipartFormDataMemoryStreamProvider : MultipartStreamProvider
    {
        public NameValueCollection FormData { get; } = new NameValueCollection();

        public Collection<HttpContent> FileContents { get; } = new Collection<HttpContent>();

        public override Stream GetStream(HttpContent parent, HttpContentHeaders headers)
        {
            // Every part, files included, is held in memory, so large uploads cost memory and not
            // disk.
            return new MemoryStream();
        }

        public override async Task ExecutePostProcessingAsync()
        {
            foreach (var content in Contents)
            {
                var disposition = content.Headers.ContentDisposition;
                // Any part without a file name is treated as a plain form field, including a part
                // with no Content-Disposition header at all.
                if (string.IsNullOrEmpty(disposition?.FileName))
                {
                    // Field names arrive quoted, so "\"title\"" becomes title. If a name repeats,
                    // NameValueCollection keeps every value, and the indexer returns them joined
                    // by commas.
                    FormData.Add(disposition?.Name?.Trim('"'), await content.ReadAsStringAsync());
                }
                else
                {
                    // The file part is kept as HttpContent and is not read here; callers read it
                    // from FileContents later.
                    FileContents.Add(content);
                }
            }
        }
    }
}

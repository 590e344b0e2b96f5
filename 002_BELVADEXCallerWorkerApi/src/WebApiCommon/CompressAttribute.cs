/*
 * Web API filter that runs after an action and replaces the response content with a gzip or
 * deflate compressed copy. It prefers gzip when the request accepts both, and it copies the
 * original content headers except Content-Length. The response is left untouched when it has no
 * content or neither encoding is accepted.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Web.Http.Filters;

namespace WebApiCommon
{
    /// <summary>
    /// 压缩应答：请求头 Accept-Encoding 接受 gzip（或 deflate）时压缩应答内容
    /// </summary>
    public class CompressAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuted(HttpActionExecutedContext context)
        {
            var content = context.Response?.Content;
            // Values are lowercased and compared whole; quality weights are not considered.
            var accepted = context.Request.Headers.AcceptEncoding.Select(x => x.Value.ToLowerInvariant()).ToList();
            string encoding = accepted.Contains("gzip") ? "gzip" : accepted.Contains("deflate") ? "deflate" : null;
            if (content == null || encoding == null)
            {
                return;
            }
            // Waits synchronously for the whole body to be read.
            byte[] bytes = content.ReadAsByteArrayAsync().Result;
            var output = new MemoryStream();
            // leaveOpen keeps output usable after the compressor is disposed, and disposing it
            // writes the final compressed block.
            using (Stream zip = encoding == "gzip" ? (Stream)new GZipStream(output, CompressionMode.Compress, true) : new DeflateStream(output, CompressionMode.Compress, true))
            {
                zip.Write(bytes, 0, bytes.Length);
            }
            var compressed = new ByteArrayContent(output.ToArray());
            // Content-Length is skipped because it gives the uncompressed size; the new content
            // reports its own.
            foreach (var header in content.Headers.Where(x => x.Key != "Content-Length"))
            {
                compressed.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            compressed.Headers.ContentEncoding.Add(encoding);
            context.Response.Content = compressed;
        }
    }
}

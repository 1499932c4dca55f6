/*
 * Accepts an uploaded file and stores it, then returns the new file's id and a URL for it. Both
 * endpoints send the file into UploadFile, which takes a configuration key. That key names a
 * section holding the storage path, the allowed content types and the size limit in KB. UploadFile
 * checks the file against that section and the requested subfolder, then inserts a SysFile row. It
 * builds a normalized object name and writes the bytes to the backend chosen by FileLocation. The
 * bucketName field is instance state, and each UploadFile call overwrites it from the Minio
 * configuration before it is used.
 */
using Mapster;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using OnceMi.AspNetCore.OSS;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Norlavo.SYS.Application.Service.System.Config.Dto;
using Norlavo.SYS.Core;
using Norlavo.SYS.Core.Enum;

namespace Norlavo.SYS.Application.Service.Common.BasicService
{
    /// <summary>
    /// 公共基础接口    
    /// </summary>
    [ApiDescriptionSettings(new[] { "系统接口" }, Name = "CommomService", Order = 10)]
    [Route("api/commom")]
    public class CommomService : IDynamicApiController, ITransient, IPrivateDependency
    {
        private readonly SysFileService _fileservice;
        private readonly IConfiguration _configuration;
        private readonly ISysConfigService _sysConfigService;
        private readonly IOSSServiceFactory _oSSServiceFactory;
        // The initial value is never used for storage, because UploadFile replaces it with the
        // configured Minio bucket before the row is built or the object is written.
        private string bucketName = "bucketName";

        public CommomService(SysFileService fileservice, IConfiguration configuration, IOSSServiceFactory oSSServiceFactory,
            ISysConfigService sysConfigService)
        {
            _fileservice = fileservice;
            _configuration = configuration;
            _sysConfigService = sysConfigService;
            _oSSServiceFactory = oSSServiceFactory;
        }

        /// <summary>
        /// 公共上传文件接口    
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        [HttpPost("upload")]
        public async Task<XnRestfulResult<dynamic>> uploadext(IFormFile file)
        {
            // Uses the default configuration key with no subfolder, so it behaves exactly like
            // newupload called with only a file.
            return await UploadByPath(file, "UploadFile:Default");
        }
        /// <summary>
        /// 公共上传文件接口  按需调用
        /// <para>使用请参考： <see cref="XnPathKeys"/></para>
        /// </summary>
        /// <param name="file"></param>
        /// <param name="path">上传文件的路由地址 默认default</param>
        /// <returns></returns>
        [HttpPost("newupload")]
        public async Task<XnRestfulResult<dynamic>> UploadByPath(IFormFile file, string path = "UploadFile:Default", string folder = "")
        {
            // The path argument is a configuration key prefix, not a storage path. Passing null,
            // "" or spaces falls back to the same "UploadFile:Default" section that uploadext
            // uses.
            string configPath = string.IsNullOrWhiteSpace(path) ? "UploadFile:Default" : path;
            // The location is fixed to Minio here, so calls through this endpoint always take the
            // Minio branch of UploadFile's switch.
            var result = await UploadFile(file, configPath, FileLocation.Minio,folder);
            if (result != null)
            {
                var res = new XnRestfulResult<dynamic>()
                {
                    Code = StatusCodes.Status200OK,
                    Success = true,
                    Data = result
                };
                return res;
            }
            return new XnRestfulResult<dynamic>();
        }
        /// <summary>
        /// 上传文件通用方法
        /// </summary>
        /// <param name="file">上传的文件</param>
        /// <param name="key">上传配置的键</param>
        /// <returns></returns>
        [NonAction]
        async Task<dynamic> UploadFile(IFormFile file, string key, FileLocation fileLocation, string subFolder = "")
        {
            // 计算目录
            var basePath = CurrentUserInfo.TenantId.ToString() + "/" + _configuration[$"{key}:path"];
            // The subfolder is checked only after the tenant base path is built. Any ".." segment
            // causes a rejection before anything is stored.
            if (!IsRelativeSubFolder(subFolder))
            {
                throw Oops.Oh("文件夹名称不合法");
            }
            // The subfolder is trimmed of slashes and given one leading slash: "/img/a/" becomes
            // "/img/a", and an empty value adds nothing.
            var subPath = string.IsNullOrWhiteSpace(subFolder) ? "" : "/" + subFolder.Trim('/');
            // Example: with tenant 5, a configured path "upload" and subfolder "img", the result
            // is "5/upload/img". Trimming only affects the ends of the string.
            var path = (basePath + subPath).Trim('/');
            // The client-sent ContentType must exactly match one entry in the {key}:contentType
            // list. If it does not, error D9004 is thrown.
            var allowContentType = _configuration.GetSection($"{key}:contentType").Get<IEnumerable<string>>();
            // 验证格式
            if (!allowContentType.Contains(file.ContentType))
            {
                throw Oops.Oh(ErrorCode.D9004);
            }
            // maxSize is read as whole kilobytes, so the configured value must be an integer
            // string for long.Parse to accept it.
            var allowMaxSize = long.Parse(_configuration[$"{key}:maxSize"]);
            // The size is truncated to whole KB: 1,500,000 bytes is 1464.84, which becomes 1464.
            // Anything under 1024 bytes counts as 0.
            var fileSizeKb = (long)(file.Length / 1024.0);

            // The comparison is strictly greater, so a file exactly at maxSize KB is accepted.
            if (fileSizeKb > allowMaxSize)
            {
                throw Oops.Oh(ErrorCode.D9005);
            }
            // 接收文件原始名
            var originalFilename = file.FileName;
            // The extension keeps its dot and is lowercased: "Photo.JPG" becomes ".jpg". The row
            // stores it without the dot as "jpg".
            var fileSuffix = Path.GetExtension(file.FileName).ToLower();
            //文件路由
            var minioConfig = await _sysConfigService.GetMinioConfigInfo();
            // This overwrites the field, so the row, the object write and the URL all use the
            // bucket from the system Minio configuration.
            bucketName = minioConfig.BucketName;

            //存储数据库
            var newFile = await new SysFile()
            {
                FileLocation = (int)fileLocation,
                FileBucket = bucketName,
                FileOriginName = originalFilename,
                FileSuffix = fileSuffix.TrimStart('.'),
                FileSizeKb = fileSizeKb.ToString(),
                FilePath = path
            }.InsertNowAsync();

            // 规范化文件名
            var nameWithoutExt = Path.GetFileNameWithoutExtension(originalFilename);
            // Any character other than an ASCII letter, digit, "_" or "-" becomes "_": "报告 v1.2"
            // becomes "___v1_2". A name with nothing before its extension, such as ".pdf", falls
            // back to "file".
            var safeName = Regex.Replace(string.IsNullOrWhiteSpace(nameWithoutExt) ? "file" : nameWithoutExt, @"[^a-zA-Z0-9_\-]", "_");
            // A local-time stamp down to milliseconds (15 digits) keeps repeated uploads of the
            // same name apart, giving "a_<stamp>.png".
            var timestamp = DateTime.Now.ToString("yyMMddHHmmssfff");
            var finalName = $"{safeName}_{timestamp}{fileSuffix}";
            // The row is inserted first, so its Id exists for the response. The object name is
            // assigned afterwards on the returned entity and is read back when the URL is built.
            newFile.Entity.FileObjectName = finalName;
            switch (fileLocation)
            {
                case FileLocation.AliYun:
                    var filePath = path + "/" + finalName;
                    var stream = file.OpenReadStream();
                    // The provider name passed to the factory selects the Aliyun OSS client. The
                    // object key is the directory path plus the final name.
                    var _aliyunoss = _oSSServiceFactory.Create("aliyun");
                    await _aliyunoss.PutObjectAsync(bucketName, filePath, stream);
                    break;
                case FileLocation.Tencent:
                    var filePath2 = path + "/" + finalName;
                    var stream2 = file.OpenReadStream();
                    // Same as the Aliyun branch, but it uses the "qcloud" provider client.
                    var _qcloudoss = _oSSServiceFactory.Create("qcloud");
                    await _qcloudoss.PutObjectAsync(bucketName, filePath2, stream2);
                    break;
                case FileLocation.Minio:
                    var filePath3 = path + "/" + finalName;
                    // Uses the factory's default client, then overwrites its endpoint and keys
                    // with values from the system configuration, with HTTPS and caching turned
                    // off.
                    var _minoss = _oSSServiceFactory.Create();
                    _minoss.Options.Endpoint = minioConfig.Endpoint;
                    _minoss.Options.AccessKey = minioConfig.AccessKey;
                    _minoss.Options.SecretKey = minioConfig.SecretKey;
                    _minoss.Options.IsEnableHttps = false;
                    _minoss.Options.IsEnableCache = false;
                    await _minoss.PutObjectAsync(bucketName, filePath3, file.OpenReadStream());
                    break;
                default:
                    // Any other location writes to local disk under the web root, creating the
                    // directory tree when it is missing.
                    var filePath4 = Path.Combine(App.WebHostEnvironment.WebRootPath, path);
                    // 目录不存在就先创建
                    if (!Directory.Exists(filePath4))
                    {
                        Directory.CreateDirectory(filePath4);
                    }
                    // 保存文件路径
                    using (var fileStream = File.Create(Path.Combine(filePath4, finalName)))
                    {
                        await file.CopyToAsync(fileStream);
                    }
                    break;
            }
            // The URL is always built from the Minio base address and bucket, whatever location
            // was used. Example: base "files.host", bucket "docs", path "5/upload" and name
            // "a_<stamp>.png" give "files.host/docs/5/upload/a_<stamp>.png".
            return new
            {
                id = newFile.Entity.Id,
                url = minioConfig.FilePath.Trim('/') + "/" + minioConfig.BucketName.Trim('/') + "/" +
                        newFile.Entity.FilePath.Trim('/') + "/" + newFile.Entity.FileObjectName.Trim('/')
            };
        }

        /// <summary>
        /// 判断子目录是否只向下层延伸（不含上级目录跳转）
        /// </summary>
        private static bool IsRelativeSubFolder(string subFolder)
        {
            // With no subfolder, files land directly in the tenant base path.
            if (string.IsNullOrWhiteSpace(subFolder))
            {
                return true;
            }
            // Both "/" and "\\" count as separators. Empty segments from doubled slashes are
            // dropped before checking.
            foreach (var part in subFolder.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Segments are trimmed first, so " .. " is rejected too. Names such as "..." or
                // "a..b" pass.
                if (part.Trim() == "..")
                {
                    return false;
                }
            }
            return true;
        }


    }
}

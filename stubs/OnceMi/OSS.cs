// Stand-in for OnceMi.AspNetCore.OSS (not served by any registry). The object-storage server can't be
// had, so each endpoint is a folder on this machine and an object is the file
// {folder}/{Endpoint}/{bucket}/{objectName}.
namespace OnceMi.AspNetCore.OSS
{
    /// <summary>Where and as whom a service stores; each created service has its own copy.</summary>
    public class OSSOptions
    {
        public string Endpoint { get; set; }

        public string AccessKey { get; set; }

        public string SecretKey { get; set; }

        public bool IsEnableHttps { get; set; }

        public bool IsEnableCache { get; set; }
    }

    public interface IOSSService
    {
        /// <summary>Read when an object is put, so changes made after Create() count.</summary>
        OSSOptions Options { get; }

        Task<bool> PutObjectAsync(string bucketName, string objectName, Stream data, CancellationToken cancellationToken = default);
    }

    public interface IOSSServiceFactory
    {
        IOSSService Create();

        IOSSService Create(string name);
    }

    /// <summary>Hands out services that store under one folder of this machine.</summary>
    public class OSSServiceFactory : IOSSServiceFactory
    {
        private readonly string _folder;

        public OSSServiceFactory(string folder) => _folder = folder;

        public IOSSService Create() => Create("default");

        public IOSSService Create(string name) => new FolderOSSService(_folder);

        private sealed class FolderOSSService : IOSSService
        {
            private readonly string _folder;

            public FolderOSSService(string folder) => _folder = folder;

            public OSSOptions Options { get; } = new OSSOptions();

            public async Task<bool> PutObjectAsync(string bucketName, string objectName, Stream data, CancellationToken cancellationToken = default)
            {
                if (string.IsNullOrWhiteSpace(Options.Endpoint)) throw new ArgumentException("Endpoint is empty.");
                var path = Path.GetFullPath(Path.Combine(_folder, Options.Endpoint.Replace(':', '_'), bucketName, objectName));
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                await using var file = File.Create(path);
                await data.CopyToAsync(file, cancellationToken);
                return true;
            }
        }
    }
}

// Stands in for Firebase Storage: a bucket is a folder under FirebaseStorage.LocalFolder; put/get copy files.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Firebase.Storage {
    public class FirebaseStorage {
        // Stand-in setting: where the buckets' files are kept.
        public static string LocalFolder = Path.Combine(Path.GetTempPath(), "firebase-storage-standin");
        public static FirebaseStorage DefaultInstance { get; } = new FirebaseStorage();

        // gs://<bucket>/<path>
        public StorageReference GetReferenceFromUrl(string url) {
            if (!url.StartsWith("gs://")) throw new ArgumentException("Not a gs:// url: " + url);
            string rest = url.Substring(5);
            int slash = rest.IndexOf('/');
            return slash < 0 ? new StorageReference(rest, "") : new StorageReference(rest.Substring(0, slash), rest.Substring(slash + 1));
        }
    }

    public class StorageMetadata {
        public Uri DownloadUrl { get; internal set; }
    }

    public class StorageReference {
        private readonly string bucket;
        private readonly string path;

        internal StorageReference(string bucket, string path) {
            this.bucket = bucket;
            this.path = string.Join("/", path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries));
        }

        public StorageReference Child(string childPath) {
            return new StorageReference(bucket, path + "/" + childPath);
        }

        private string StoredFile {
            get { return Path.Combine(Path.Combine(FirebaseStorage.LocalFolder, bucket), path); }
        }

        private static string LocalFile(string fileUrl) {
            return fileUrl.StartsWith("file://") ? fileUrl.Substring(7) : fileUrl;
        }

        private static void Copy(string from, string to) {
            if (!File.Exists(from)) throw new FileNotFoundException("Object does not exist at location.", from);
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            File.Copy(from, to, true);
        }

        public Task<StorageMetadata> PutFileAsync(string localFileUrl) {
            TaskCompletionSource<StorageMetadata> done = new TaskCompletionSource<StorageMetadata>();
            try {
                Copy(LocalFile(localFileUrl), StoredFile);
                // DownloadUrl is the local file's path here, not an https download url, and the
                // task is already complete.
                done.SetResult(new StorageMetadata { DownloadUrl = new Uri(StoredFile) });
            } catch (Exception e) {
                done.SetException(e);
            }
            return done.Task;
        }

        public Task GetFileAsync(string destinationFileUrl) {
            TaskCompletionSource<bool> done = new TaskCompletionSource<bool>();
            try {
                Copy(StoredFile, LocalFile(destinationFileUrl));
                done.SetResult(true);
            } catch (Exception e) {
                done.SetException(e);
            }
            return done.Task;
        }
    }
}

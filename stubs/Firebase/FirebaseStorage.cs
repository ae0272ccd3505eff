// Stands in for the Firebase Unity SDK's Storage (the game's server), written for this project: objects are
// files under the data folder (Application.persistentDataPath/storage), their download URLs file:// URLs.
using System;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase.Storage
{
    public class FirebaseStorage
    {
        public static FirebaseStorage DefaultInstance { get; } = new FirebaseStorage();

        /// <summary>The bucket's root: there is one bucket here, whatever the URL names.</summary>
        public StorageReference GetReferenceFromUrl(string url) => new StorageReference("");
    }

    public class StorageReference
    {
        readonly string path;

        internal StorageReference(string path) { this.path = path; }

        public StorageReference Child(string child) => new StorageReference((path + "/" + child).Trim('/'));

        string file => Path.GetFullPath(Path.Combine(Application.persistentDataPath, "storage", path));

        public Task<StorageMetadata> PutBytesAsync(byte[] bytes) => Later.Run(() => {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, bytes);
            return new StorageMetadata { DownloadUrl = new Uri(file) };
        });

        public Task<Uri> GetDownloadUrlAsync() => Later.Run(() => File.Exists(file)
            ? new Uri(file) : throw new FileNotFoundException("Object does not exist at location: " + path));
    }

    public class StorageMetadata
    {
        public Uri DownloadUrl { get; internal set; }
    }
}

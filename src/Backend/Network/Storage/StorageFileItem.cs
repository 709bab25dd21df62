/*
 * Packages an image with its content type, remote relative path, file name and string metadata for
 * upload. The constructor is private, so items come only from the two Create overloads. Activity
 * share images become PNG files stored under the activity's server id, and session snapshots
 * become JPEG files stored under the session id.
 */
using System.Collections.Generic;
using Sydenor.Backend.Activity.Model;
using UnityEngine;

namespace Sydenor.Backend.Network.Storage
{
    public class StorageFileItem
    {
        private const string ContentTypeJpeg = "image/jpeg";
        private const string ContentTypePng = "image/png";

        public string RelativePath { get; }
        public string FileName { get; }
        public byte[] Binary { get; }
        public string ContentType { get; }
        public Dictionary<string, string> Metadata { get; }

        private StorageFileItem(
            byte[] binary,
            string contentType,
            string relativePath,
            string fileName,
            Dictionary<string, string> metadata)
        {
            Binary = binary;
            ContentType = contentType;
            RelativePath = relativePath;
            FileName = fileName;
            Metadata = metadata;
        }

        public static StorageFileItem Create(
            string firebaseUid, ActivityShareImage image)
        {
            // userId is null when the activity has no user, because the null-conditional yields
            // null for the whole expression. Only this overload sets activityId and userId.
            var metadata = new Dictionary<string, string>()
            {
                { "firebaseUID", firebaseUid },
                { "Type", image.TypeAsString() },
                { "activityId", image.Activity.ServerId },
                { "userId", image.Activity.User?.UserId.ToString() },
                { "sessionId", image.Activity.SessionId.ToString() },
            };

            return new StorageFileItem(
                image.ImageData, ContentTypePng, image.Activity.ServerId, image.Name, metadata);
        }
        
        public static StorageFileItem Create(
            string firebaseUid, SessionSnapshotImage image)
        {
            // Type is the fixed string "snapshot" here, and duration is written as text with its
            // default ToString.
            var metadata = new Dictionary<string, string>()
            {
                { "firebaseUID", firebaseUid },
                { "Type", "snapshot" },
                { "sessionId", image.SessionId },
                { "duration", image.Duration.ToString() },
            };

            return new StorageFileItem(
                image.ImageData, ContentTypeJpeg, image.SessionId, image.Name, metadata);
        }
    }
}

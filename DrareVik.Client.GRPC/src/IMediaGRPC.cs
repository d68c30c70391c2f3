/*
 * Declares the client contract for media: deleting items, managing media libraries and their
 * contents, editing media, listing all media, reading remote drive information and sending text
 * requests.
 */
using DrareVik.Protobuf;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DrareVik.Client.GRPC
{
    public interface IMediaGRPC
    {
        /// <summary>
        /// Overloaded to delete either a batch or a single item.
        /// </summary>
        Task Delete(IEnumerable<MediaData> selectedMedias);
        Task Delete(MediaData media);
        Task<List<MediaLibInfo>> AllMediaLibs();
        Task AddMediaLib(MediaLibInfo MediaLibInfo);
        Task EditMediaLib(MediaLibInfo MediaLibInfo);
        Task DeleteMediaLib(MediaLibInfo MediaLibInfo);
        Task EditMedia(MediaData media);
        Task EditMediaList(MediaLibInfo mediaLibInfo);
        Task<Drives> GetRemoteDriveInfo();
        Task<List<MediaData>> GetAllMedias();

        Task<TextReply> TextControlAsync(TextRequest textTask);
    }
}

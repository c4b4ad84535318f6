using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using QClick.Models.ActionDatas;

namespace QClick.Services.ImageProcessServices;

public interface IImageProcessService
{
    (Position?, double) FindImagePosition(byte[] smallImageBytes, byte[] largeImageBytes, double confidence);
    (Position?, double) FindImagePosition(byte[] smallImageBytes, byte[] largeImageBytes, double confidence, CancellationToken cancellationToken);
    Task<string> RecognizeTextFromImage(byte[] imageBytes, bool preferNumber);
    Task<List<(string Text, Position Position)>> RecognizeWordsFromImage(byte[] imageBytes);
}

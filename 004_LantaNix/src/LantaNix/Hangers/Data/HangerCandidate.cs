/*
 * Holds one selectable hanger type: its display label, its element id value and its preview image.
 */
using System.Windows.Media;

namespace LantaNix.Hangers.Data;

internal class HangerCandidate(string name, long id, ImageSource img)
{
    public string Name { get; set; } = name;
    public long Id { get; set; } = id;
    public ImageSource Img { get; set; } = img;
}

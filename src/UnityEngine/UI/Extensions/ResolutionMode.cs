using UnityEngine;

namespace UnityEngine.UI.Extensions {
    /// <summary>
    /// The values to use when resolution mode is set to Per Quad, or Per Line.
    /// 
    /// None: Use 16 verts per quad, or 8 per line beginning and end
    /// 
    /// Per Segment: Each segment between points uses 16 verts, or 8 for continuing, or a configurable value for beginning and end.
    /// 
    /// Per Line: Every line uses 16 verts, or a configurable value for beginning and end.
    /// </summary>
    public enum ResolutionMode {
        /// <summary>
        /// None, PerSegment and PerLine follow the order of the summary above; the member order
        /// sets their underlying numbers.
        /// </summary>
        None,
        PerSegment,
        PerLine
    }
}

/*
 * Gathers PNG paths. Locations are added first; then CollectResources scans basePath plus each
 * location, subfolders included, and refills UIlists with '/'-separated paths, so each call
 * replaces the last result.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MiniMap.Utils
{
    public class CustomResourceManager
    {
        /// <summary>
        /// Collects the PNG files under basePath + each location, subfolders included.
        /// </summary>
        public class ResourceDepotCopy
        {
            private readonly string basePath;
            private readonly List<string> locations = new List<string>();

            /// <summary>
            /// The collected paths, with '/' separators.
            /// </summary>
            public List<string> UIlists { get; } = new List<string>();

            public ResourceDepotCopy(string basePath)
            {
                this.basePath = basePath;
            }

            public void AddLocation(string location)
            {
                locations.Add(location);
            }

            public void CollectResources()
            {
                UIlists.Clear();
                foreach (var location in locations)
                {
                    // Paths are sorted within each location only. basePath and location are joined
                    // as plain strings, so basePath needs its trailing '/', and a missing folder
                    // throws.
                    UIlists.AddRange(Directory.GetFiles(basePath + location, "*.png", SearchOption.AllDirectories)
                        .Select(path => path.Replace('\\', '/')).OrderBy(path => path));
                }
            }
        }
    }
}

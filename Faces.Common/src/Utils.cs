/*
 * Supplies a hash that is stable across runs, fixed paths for the JSON store in the user's
 * application data folder, and typed load/save wrappers over ArrayPoint for each file. The static
 * path fields call GetStoreDirectory when the class is first used, which creates the folder. A
 * Load call returns the file's write time in LastModified; passing it later to an Is*Changed
 * method tells whether the file was rewritten since. Save calls overwrite a whole file.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;


namespace Faces.Common
{
    public class Utils
    {

        /// <summary>
        /// Unlike string.GetHashCode, which can differ between processes, this gives the same value
        /// for the same text on every run. A null str throws on str.Length.
        /// </summary>
        public static int GetDeterministicHashCode(string str)
        {
            // Overflow in the shifts and multiplications wraps instead of throwing.
            unchecked
            {
                int hash1 = (5381 << 16) + 5381;
                int hash2 = hash1;
                // Characters go in pairs: even indexes into hash1, odd into hash2, each step
                // multiplying by 33 (shift by 5 plus itself) and XORing the char. For "abc": i=0
                // feeds 'a' and 'b', i=2 feeds 'c', then breaks.
                for (var i = 0; i < str.Length; i += 2)
                {
                    hash1 = ((hash1 << 5) + hash1) ^ str[i];
                    // On odd lengths this stops before reading str[i + 1] past the end.
                    if (i == str.Length - 1)
                        break;
                    hash2 = ((hash2 << 5) + hash2) ^ str[i + 1];
                }
                // An empty string returns this combination of the two starting values.
                return hash1 + (hash2 * 1566083941);
            }
        }


        /// <summary>
        /// Each path is resolved once, when Utils is first touched, so the store folder exists at
        /// that point.
        /// </summary>
        public static string facesJson = Path.Combine(GetStoreDirectory(), "_faces.json");
        public static string faceDiscrJson = Path.Combine(GetStoreDirectory(), "_faceDescrip.json");
        public static string clustersJson = Path.Combine(GetStoreDirectory(), "_clusters.json");
		public static string personsJson = Path.Combine(GetStoreDirectory(), "_persons.json");
		public static string dirsJson = Path.Combine(GetStoreDirectory(), "dirs.json");
		public static string predictionsJson = Path.Combine(GetStoreDirectory(), "_predictions.json");
		public static string similarsJson = Path.Combine(GetStoreDirectory(), "_similars.json");
		/// <summary>
		/// Database stores liner descriptors of faces and is trained by predicted faces.
		/// </summary>
		public static string TrainDB = Path.Combine(GetStoreDirectory(), "_train.db");
		public static string TrainDBTemp = Path.Combine(GetStoreDirectory(), "_train.db.temp");
		/// <summary>
		/// Database stores fisher descriptors of faces and is trained by predicted faces.
		/// </summary>
		public static string TrainFisherDB = Path.Combine(GetStoreDirectory(), "_train-fisher.db");
		public static string TrainFisherDBTemp = Path.Combine(GetStoreDirectory(), "_train-fisher.db.temp");
		/// <summary>
		/// Database stores Eigen descriptors of faces and is trained by predicted faces.
		/// </summary>
		public static string TrainEigenDB = Path.Combine(GetStoreDirectory(), "_train-Eigen.db");
		public static string TrainEigenDBTemp = Path.Combine(GetStoreDirectory(), "_train-Eigen.db.temp");


		/// <summary>
		/// Builds a subfolder of the current user's application data folder and creates it when
		/// absent.
		/// </summary>
		public static string GetStoreDirectory()
        {            
            string apdata = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            apdata = Path.Combine(apdata, "Caltaro.Faces");
            if(!Directory.Exists(apdata))
            {
                Directory.CreateDirectory(apdata);
            }
            return apdata;
        }

        /// <summary>
        /// Uses the machine-wide application data folder with a fixed subpath appended by plain
        /// concatenation, creating the folder on each get if missing.
        /// </summary>
        public static string GetUnknownFacesDirectory
        {
            get
            {
                var apdata = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                apdata += @"\Daminion Software\Caltaro Server\Faces\Unknown";
                if (!Directory.Exists(apdata))
                {
                    Directory.CreateDirectory(apdata);
                }
                return apdata;
            }
        }

        /// <summary>
        /// Returns true when the file was written after lastTime; a missing file is never reported as
        /// changed.
        /// </summary>
        static bool IsFileChange(string fileName, DateTime lastTime)
        {
            var fi = new FileInfo(fileName);
            if (fi.Exists)
                return fi.LastWriteTime > lastTime;
            else
                return false;
        }
        /// <summary>
        /// Pass LastModified from the matching Load call; true only if the file now exists with a
        /// later write time.
        /// </summary>
        public static bool IsFacesChanged(DateTime lastTime)
        {
            return IsFileChange(facesJson, lastTime);
        }

        public static bool IsPersonsChanged(DateTime lastTime)
        {
            return IsFileChange(personsJson, lastTime);
        }
        public static bool IsPredictionsChanged(DateTime lastTime)
        {
            return IsFileChange(predictionsJson, lastTime);
        }
        public static bool IsSimilarsChanged(DateTime lastTime)
        {
            return IsFileChange(similarsJson, lastTime);
        }
		/// <summary>
		/// Adds full paths of files matching the filter pattern to the caller's list, then recurses
		/// into each subdirectory when recursive is set. Nothing is deduplicated, and errors from
		/// the directory calls are not caught.
		/// </summary>
		public static void FindImages(string dir, IList<string> files, string filter, bool recursive)
		{
			var di = new DirectoryInfo(dir);
			var fis = di.GetFiles(filter);
			foreach (var fi in fis)
			{
				files.Add(fi.FullName);
			}

			if (recursive)
			{
				var dis = di.GetDirectories();
				foreach (var did in dis)
				{
					FindImages(did.FullName, files, filter, recursive);
				}
			}
		}

		/// <summary>
		/// Reads a JSON array into a List; null Data, from a missing or unreadable file, becomes an
		/// empty list.
		/// </summary>
		public static List<Face> LoadFacesEx()
		{
			var res = ArrayPoint<List<Face>>.LoadArray(faceDiscrJson);
			if (res.Data != null)
				return res.Data;
			else
				return new List<Face>();
		}
		/// <summary>
		/// Data may be null when the file is missing or fails to parse; LastModified is then
		/// DateTime.MinValue or the file time.
		/// </summary>
		public static ArrayPoint<SearchDirectory[]> LoadDirs()
		{
			return ArrayPoint<SearchDirectory[]>.LoadArray(dirsJson);
		}

		public static ArrayPoint<Similar[]> LoadSimilars()
		{
			return ArrayPoint<Similar[]>.LoadArray(similarsJson);
		}

		public static ArrayPoint<FileFaces[]> LoadFaces()
        {
            return ArrayPoint<FileFaces[]>.LoadArray(facesJson);
        }
        public static ArrayPoint<SimilarCluster[]> LoadClusters()
        {
            return ArrayPoint<SimilarCluster[]>.LoadArray(clustersJson);
        }
        /// <summary>
        /// Rewriting a file moves its write time forward, so Is*Changed with a timestamp from an
        /// earlier load reports true, even after this process's own save.
        /// </summary>
        public static void SaveClusters(SimilarCluster[] clusters)
        {
            ArrayPoint<SimilarCluster[]>.SaveArray(clustersJson, clusters);
        }
        public static void SaveFaces(FileFaces[] faces)
        {
            ArrayPoint<FileFaces[]>.SaveArray(facesJson, faces);
        }

        /// <summary>
        /// Writes Face[] to the same file LoadFacesEx reads as List&lt;Face&gt;; both are plain
        /// JSON arrays.
        /// </summary>
        public static void SaveFacesEx(Face[] faces)
        {
            ArrayPoint<Face[]>.SaveArray(faceDiscrJson, faces);
        }

        public static ArrayPoint<Person[]> LoadPersons()
        {
            return  ArrayPoint<Person[]>.LoadArray(personsJson);
        }

        public static void SaveDirs(SearchDirectory[] dirs)
        {
            ArrayPoint<SearchDirectory[]>.SaveArray(dirsJson, dirs);
        }
        public static ArrayPoint<Prediction[]> LoadPredictions()
        {
            return ArrayPoint<Prediction[]>.LoadArray(predictionsJson);
        }

        public static void SavePersons(Person[] persons)
        {
            ArrayPoint<Person[]>.SaveArray(personsJson, persons);
        }

        public static void SavePredictions(Prediction[] predictions)
        {
            ArrayPoint<Prediction[]>.SaveArray(predictionsJson, predictions);
        }
        public static void SaveSimilars(Similar[] similars)
        {
            ArrayPoint<Similar[]>.SaveArray(similarsJson, similars);
        }

    }

   
}

/*
 * Loads and saves annotated canvas data: a JPG or XDM image with its georeferencing header, plus
 * an NVMZ vector annotation set, bundled together as a NEMZ zip archive. Loading extracts the
 * archive into a timestamped temp folder, then LoadCanvasImage reads the image and header and
 * LoadCanvasVector reads the vectors. Saving copies the image and its side files into a
 * timestamped temp folder, writes the vectors there and zips the folder. Every public save method
 * first requires a valid, non-Trial license from IsValidLicense, and most failures come back as a
 * null or false result with the message in the ref strError parameter.
 */
using System;
using System.IO.Compression;
using System.IO;

using Elnovex.NXDL.NRS;
using Elnovex.NXDL.NIO;
using Elnovex.NXDL.NCC;

using Elnovex.NXDL.NXAnnotation.NAnnotation;

namespace Elnovex.NXDL.NXAnnotation.NIO
{
	public static class NCanvasFileIO
	{
		/// <summary>
		/// Zips the contents of strDataFolder into strZipFile; any exception from the zip API, such
		/// as the target already existing, becomes a false return with its message in strError.
		/// </summary>
		private static bool CompressToNEMZ(string strDataFolder, string strZipFile, ref string strError)
		{
			try
			{
				ZipFile.CreateFromDirectory(strDataFolder, strZipFile);
			}
			catch (Exception ex)
			{
				strError = ex.Message;
				return false;
			}
			return true;
		}

		/// <summary>
		/// The destination is a new folder under the temp path, named from the archive's base name
		/// plus a seconds-resolution timestamp and "_ED", so "plan.nemz" extracts to
		/// "plan_&lt;timestamp&gt;_ED". On failure strFolder is reset to empty so callers get no
		/// partial path.
		/// </summary>
		private static bool DecompressNEMZ(string strZIPFile, ref string strFolder, ref string strError)
		{
			string strTempPath = Xfn.GetTempPathA();
			string strTime = DateTime.Now.ToString("yyyyMMddhhmmss");
			string strDestFolder = Path.GetFileNameWithoutExtension(strZIPFile) + "_" + strTime + "_ED";
			string fullFolderPath = Path.Combine(strTempPath, strDestFolder);

			try
			{
				ZipFile.ExtractToDirectory(strZIPFile, fullFolderPath);
			}
			catch (Exception ex)
			{
				strFolder = "";
				strError = ex.Message;
				return false;
			}
			strFolder = fullFolderPath;
			return true;
		}

		public static XRSLoadFile LoadXRSFile(string filePath, XRasterIO rasterIO, ref string strError, bool calcStatistics, eIOCreateXLDMode createXLD)
		{
			if (rasterIO == null || string.IsNullOrEmpty(filePath))
			{
				strError = ("Input file Error");
				return null;
			}
			// Opening and immediately closing the file with shared read access works as a
			// readability probe, so a missing or locked file yields an exception message here
			// instead of reaching rasterIO.LoadFile.
			try
			{
				FileStream fs = System.IO.File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
				fs.Flush();
				fs.Close();
			}
			catch (Exception ex)
			{
				strError = ex.Message;
				return null;
			}

			// rasterIO does the actual load and overwrites strError through its out parameter.
			return rasterIO.LoadFile(filePath, out strError, calcStatistics, createXLD);
		}

		/// <summary>
		/// The license is checked before the arguments, so a Trial or invalid license gets the
		/// license message even when the inputs are null.
		/// </summary>
		public static bool SaveXRSFile(ref XRSSaveFile saveFile, string filePath, XRasterIO rasterIO, string formatKey, ref string strError, XThread thd)
		{
			eLicenseType licenseType = eLicenseType.Trial;

			if (!IsValidLicense(ref licenseType) || licenseType == eLicenseType.Trial)
			{
				strError = "This license is not valid for save data.\nPlease check the XDL license type or expiration date.";
				return false;
			}

			if (saveFile == null || rasterIO == null || string.IsNullOrEmpty(filePath))
			{
				strError = "Input file error.";
				return false;
			}

			return rasterIO.Export(ref saveFile, filePath, formatKey, out strError, thd);
		}

		/// <summary>
		/// Only paths whose extension upper-cases to ".XML" are accepted, so "a.xml" and "A.XML"
		/// both pass; the file is then probed for readability before NCanvasFileHeader.ReadXML
		/// parses it.
		/// </summary>
		public static NCanvasFileHeader LoadFileHeader(string filePath, ref string strError)
		{
			if (String.IsNullOrEmpty(filePath))
			{
				strError = "Input file error.";
				return null;
			}
			if (Path.GetExtension(filePath).ToUpper().CompareTo(".XML") != 0)
			{
				strError = "XML 파일을 입력하세요.";
				return null;
			}

			strError = string.Empty;
			try
			{
				FileStream fs = System.IO.File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
				fs.Flush();
				fs.Close();
			}
			catch (Exception ex)
			{
				strError = ex.Message;
				return null;
			}
			return NCanvasFileHeader.ReadXML(filePath, ref strError);
		}

		public static bool SaveFileHeader(NCanvasFileHeader fileHeader, string filePath, ref string strError)
		{
			eLicenseType licenseType = eLicenseType.Trial;

			if (!IsValidLicense(ref licenseType) || licenseType == eLicenseType.Trial)
			{
				strError = "This license is not valid for save data.\nPlease check the XDL license type or expiration date.";
				return false;
			}

			// Cleared first because success is judged afterwards by WriteXML leaving strError
			// empty.
			strError = string.Empty;
			if (string.IsNullOrEmpty(filePath))
			{
				strError = "Input file error.";
				return false;
			}
			if (fileHeader == null)
			{
				strError = "메타정보 입력 오류";
				return false;
			}
			if (Path.GetExtension(filePath).ToUpper().CompareTo(".XML") != 0)
			{
				strError = "XML 파일을 입력하세요.";
				return false;
			}
			fileHeader.WriteXML(filePath, ref strError);
			if (strError == String.Empty)
				return true;

			return false;
		}

		/// <summary>
		/// Reads a JPG or XDM image and pairs it with a header. For XDM the header is built from
		/// the geometry and spatial reference of the first non-null band. For JPG the header is
		/// read from the sibling .xml file and copied onto every non-null band, so the XML decides
		/// JPG georeferencing. A missing or unreadable XML fails the whole load.
		/// </summary>
		public static NCanvasFile LoadCanvasImage(string filePath, XRasterIO rasterIO, ref string strError, bool calcStatistics, eIOCreateXLDMode createXLD)
		{
			if (rasterIO == null || string.IsNullOrEmpty(filePath))
			{
				strError = ("Input file error.");
				return null;
			}
			string strExtension = Path.GetExtension(filePath);
			strExtension = strExtension.ToUpper();

			if (strExtension.CompareTo(".JPG") != 0 && strExtension.CompareTo(".XDM") != 0)
			{
				strError = "이미지 파일은 JPG 또는 XDM 파일이어야 합니다.";
				return null;
			}

			XRSLoadFile imgFile = LoadXRSFile(filePath, rasterIO, ref strError, calcStatistics, createXLD);

			if (imgFile == null)
				return null;

			NCanvasFile canvasFile = new NCanvasFile();
			canvasFile.ImgFile = imgFile;

			NCanvasFileHeader fileHeader = null;
			if (strExtension.CompareTo(".XDM") == 0)
			{
				fileHeader = new NCanvasFileHeader();
				// Only the first non-null band supplies values; if every band is null, the header
				// keeps its defaults.
				for (int i = 0; i < canvasFile.ImgFile.NumBand; i++)
				{
					XDMBand band = canvasFile.ImgFile.GetBandAt(i);
					if (band != null)
					{
						fileHeader.ULX = band.ULX;
						fileHeader.ULY = band.ULY;
						fileHeader.NX = band.XSize;
						fileHeader.NY = band.YSize;
						fileHeader.XPixelSize = band.XPixelSize;
						fileHeader.YPixelSize = band.YPixelSize;
						fileHeader.SR = band.SR;
						break;
					}
				}
			}
			else
			{
				// ChangeExtension swaps only the extension, so "scene.jpg" looks for "scene.xml"
				// in the same folder.
				fileHeader = LoadFileHeader(Path.ChangeExtension(filePath, "xml"), ref strError);
				if (fileHeader == null)
					return null;

				XDMBand band = null;
				for (int i = 0; i < canvasFile.ImgFile.NumBand; i++)
				{
					band = canvasFile.ImgFile.GetBandAt(i);
					if (band != null)
					{
						band.ULX = fileHeader.ULX;
						band.ULY = fileHeader.ULY;
						band.XSize = fileHeader.NX;
						band.YSize = fileHeader.NY;
						band.XPixelSize = fileHeader.XPixelSize;
						band.YPixelSize = fileHeader.YPixelSize;
						band.SR = fileHeader.SR;
					}

				}
			}
			canvasFile.Header = fileHeader;

			return canvasFile;
		}

		/// <summary>
		/// The output format key is chosen from the target extension (".JPG" gives "JPEG", ".XDM"
		/// gives "XDM"), and all bands are exported. For JPG only, the header is then written to a
		/// sibling .xml. The XDM path returns right after the export, because loading rebuilds an
		/// XDM header from its bands.
		/// </summary>
		public static bool SaveCanvasImage(XRSLoadFile imgFile, NCanvasFileHeader fileHeader, string filePath, XRasterIO rasterIO, ref string strError, XThread thd)
		{
			eLicenseType licenseType = eLicenseType.Trial;

			if (!IsValidLicense(ref licenseType) || licenseType == eLicenseType.Trial)
			{
				strError = "This license is not valid for save data.\nPlease check the XDL license type or expiration date.";
				return false;
			}

			if (imgFile == null || fileHeader == null || rasterIO == null || string.IsNullOrEmpty(filePath))
			{
				strError = ("Input file error.");
				return false;
			}


			string strFormatKey = string.Empty;
			string strExtension = Path.GetExtension(filePath);
			strExtension = strExtension.ToUpper();
			if (strExtension.CompareTo(".JPG") == 0)
			{
				strFormatKey = "JPEG";
			}
			else if (strExtension.CompareTo(".XDM") == 0)
			{
				strFormatKey = "XDM";
			}
			else
			{
				strError = ("JPG 또는 XDM 파일을 입력하세요.");
				return false;
			}

			XDMBand outBand = null;
			XRSSaveFile saveFile = new XRSSaveFile();
			for (int i = 0; i < imgFile.NumBand; i++)
			{
				outBand = imgFile.GetBandAt(i);
				saveFile.AddBand(ref outBand);
			}
			if (!rasterIO.Export(ref saveFile, filePath, strFormatKey, out strError, thd))
			{
				return false;
			}
			// The temporary save container is disposed only after a successful export; a failed
			// export returns first.
			if (saveFile != null)
			{
				saveFile.Dispose();
				saveFile = null;
			}

			if (strExtension.CompareTo(".XDM") == 0)
			{
				return true;
			}

			string strXMLFile = Path.ChangeExtension(filePath, "xml");
			return SaveFileHeader(fileHeader, strXMLFile, ref strError);
		}

		/// <summary>
		/// After the readability probe, parsing is left to a fresh NanBase; if its Load returns
		/// false, the object is discarded and null is returned.
		/// </summary>
		public static NanBase LoadCanvasVector(string filePath, ref string strError)
		{
			if (string.IsNullOrEmpty(filePath))
			{
				strError = "Input file error.";
				return null;
			}

			if (Path.GetExtension(filePath).ToUpper().CompareTo(".NVMZ") != 0)
			{
				strError = "NVMZ 파일을 입력하세요.";
				return null;
			}

			try
			{
				FileStream fs = System.IO.File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
				fs.Flush();
				fs.Close();
			}
			catch (Exception ex)
			{
				strError = ex.Message;
				return null;
			}

			NanBase nanBase = new NanBase();

			if (!nanBase.Load(filePath, ref strError))
				return null;

			return nanBase;
		}

		/// <summary>
		/// Requires a non-Trial license and a .NVMZ path. anBase.Sr is replaced with sr.Clone()
		/// before saving, so sr must not be null.
		/// </summary>
		public static bool SaveCanvasVector(NanBase anBase, string filePath, XSpatialReference sr, ref string strError)
		{
			eLicenseType licenseType = eLicenseType.Trial;

			if (!IsValidLicense(ref licenseType) || licenseType == eLicenseType.Trial)
			{
				strError = "This license is not valid for save data.\nPlease check the XDL license type or expiration date.";
				return false;
			}

			if (anBase == null || String.IsNullOrEmpty(filePath))
			{
				strError = "Input file error.";
				return false;
			}

			if (Path.GetExtension(filePath).ToUpper().CompareTo(".NVMZ") != 0)
			{
				strError = "NVMZ 파일을 입력하세요.";
				return false;
			}

			strError = string.Empty;

			anBase.Sr = sr.Clone();

			return anBase.Save(filePath, ref strError);
		}

		/// <summary>
		/// Extracts the archive and requires at least three files (image, header file, vectors).
		/// The image type comes from the first .JPG or .XDM found. The image and vector paths are
		/// built from the base name of files[0], which relies on every file in the archive sharing
		/// one base name, as SaveCanvasFile writes them. The early returns for a missing folder or
		/// too few files leave strError empty.
		/// </summary>
		public static NCanvasFile LoadCanvasFile(string filePath, XRasterIO rasterIO, ref string strError, bool calcStatistics, eIOCreateXLDMode createXLD)
		{
			if (rasterIO == null || string.IsNullOrEmpty(filePath))
			{
				strError = "Input file error.";
				return null;
			}

			if (Path.GetExtension(filePath).ToUpper().CompareTo(".NEMZ") != 0)
			{
				strError = "NEMZ 파일을 입력하세요.";
				return null;
			}

			strError = "";

			string strFolder = string.Empty;
			if (!DecompressNEMZ(filePath, ref strFolder, ref strError))
				return null;

			DirectoryInfo info = new DirectoryInfo(strFolder);
			if (!info.Exists)
				return null;

			FileInfo[] files = info.GetFiles();
			if (files.Length < 3)
				return null;

			string strImgExtension = string.Empty;

			string strExtension = string.Empty;
			for (int i = 0; i < files.Length; i++)
			{
				strExtension = files[i].Extension;
				strExtension = strExtension.ToUpper();
				if (strExtension == ".JPG")
				{
					strImgExtension = ".jpg";
					break;
				}
				else if (strExtension == ".XDM")
				{
					strImgExtension = ".xdm";
					break;
				}
			}
			if (String.IsNullOrEmpty(strImgExtension))
			{
				strError = "이미지 파일이 JPG 또는 XDM 이 아닙니다.";
				return null;
			}

			string strFileNameWithoutExtension = Path.GetFileNameWithoutExtension(files[0].FullName);
			// Paths are joined with a backslash, e.g. base "T" in folder F gives "F\T.jpg" and
			// "F\T.nvmz".
			string strImgPath = strFolder + "\\" + strFileNameWithoutExtension + strImgExtension;
			string strVecPath = strFolder + "\\" + strFileNameWithoutExtension + ".nvmz";

			NCanvasFile file = LoadCanvasImage(strImgPath, rasterIO, ref strError, calcStatistics, createXLD);
			if (file == null)
				return null;
			NanBase vecFile = LoadCanvasVector(strVecPath, ref strError);
			// If the vectors fail to load, the already loaded canvas image is disposed before
			// returning null.
			if (vecFile == null)
			{
				file.Dispose();
				return null;
			}
			file.VecFile = vecFile;
			file.FilePathNEMZ = filePath;
			return file;
		}

		/// <summary>
		/// Refuses to overwrite an existing target, then stages everything in "&lt;target
		/// base&gt;_&lt;timestamp&gt;_ED" under the temp path. The image is copied as
		/// "&lt;timestamp&gt;.jpg" or ".xdm" with its side files (.xhm for XDM; .xml plus an
		/// optional .xld for JPG), the vectors are saved as "&lt;timestamp&gt;.nvmz" with the
		/// image's spatial reference, and the folder is zipped to filePath. The shared timestamp
		/// base name is what LoadCanvasFile depends on.
		/// </summary>
		public static bool SaveCanvasFile(ref NCanvasFile saveFile, string filePath, XRasterIO rasterIO, ref string strError, XThread thd)
		{
			eLicenseType licenseType = eLicenseType.Trial;

			if (!IsValidLicense(ref licenseType) || licenseType == eLicenseType.Trial)
			{
				strError = "This license is not valid for save data.\nPlease check the XDL license type or expiration date.";
				return false;
			}
			if (saveFile == null || rasterIO == null || string.IsNullOrEmpty(filePath))
			{
				strError = "Input file error.";
				return false;
			}

			if (Path.GetExtension(filePath).ToUpper().CompareTo(".NEMZ") != 0)
			{
				strError = "NEMZ 파일을 입력하세요.";
				return false;
			}

			if (File.Exists(filePath))
			{
				strError = string.Format("{0} 파일이 이미 있습니다.", filePath);
				return false;
			}

			if (saveFile.ImgFile == null)
			{
				strError = "Image file is not valid.";
				return false;
			}
			if (saveFile.VecFile == null)
			{
				strError = "Vector file is not valid.";
				return false;
			}

			string strImgExtension = Path.GetExtension(saveFile.ImgFile.FilePath);
			strImgExtension = strImgExtension.ToUpper();
			if (strImgExtension != ".JPG" && strImgExtension != ".XDM")
			{
				strError = "이미지 파일 포맷은 JPG 또는 XDM 이어야 합니다.";
				return false;
			}

			//GData셋을 압축한다.
			string strTime = DateTime.Now.ToString("yyyyMMddhhmmss");
			string strTempPath = Xfn.GetTempPathA();

			string strDestFolder = Path.GetFileNameWithoutExtension(filePath) + "_" + strTime + "_ED";
			string fullFolderPath = Path.Combine(strTempPath, strDestFolder);

			string strDestFilePath = string.Empty;

			if (strImgExtension == ".XDM")
				strDestFilePath = fullFolderPath + "\\" + strTime + ".xdm";
			else
				strDestFilePath = fullFolderPath + "\\" + strTime + ".jpg";

			string strDestXMLFilePath = fullFolderPath + "\\" + strTime + ".xml";
			string strDestXLDFilePath = fullFolderPath + "\\" + strTime + ".xld";
			string strDestVecFilePath = fullFolderPath + "\\" + strTime + ".nvmz";
			string strDestXHMFilePath = fullFolderPath + "\\" + strTime + ".xhm";

			//Create folder
			DirectoryInfo info = new DirectoryInfo(fullFolderPath);
			// Called before the folder is created because the whole folder is zipped later, so it
			// should hold only the files copied below.
			NXAnnotation.NAnnotation.Nan.RemoveTemporaryFolder(fullFolderPath);
			if (!info.Exists)
				info.Create();

			// Side files of the source image are found by swapping its extension, e.g. "a.jpg"
			// gives "a.xml" and "a.xld" in the same folder.
			string strFilePath = saveFile.ImgFile.FilePath;
			string strFilePathXML = Path.ChangeExtension(strFilePath, "xml");
			string strFilePathXLD = Path.ChangeExtension(strFilePath, "xld");
			string strFilePathXHM = Path.ChangeExtension(strFilePath, "xhm");

			try
			{
				//Copy img file
				File.Copy(strFilePath, strDestFilePath, true);

				if (strImgExtension == ".XDM")
				{
					File.Copy(strFilePathXHM, strDestXHMFilePath, true);
				}
				else
				{

					//Copy xml file
					File.Copy(strFilePathXML, strDestXMLFilePath, true);

					// The .xld is optional for JPG, but a missing .xml or .xhm throws and fails
					// the save.
					if (File.Exists(strFilePathXLD))
						File.Copy(strFilePathXLD, strDestXLDFilePath, true);
				}
			}
			catch (Exception ex)
			{
				strError = ex.Message;
				return false;
			}

			if (!SaveCanvasVector(saveFile.VecFile, strDestVecFilePath, saveFile.ImgFile.SR, ref strError))
				return false;

			// Reset so that strError reflects only the compression and cleanup steps.
			strError = string.Empty;
			bool retA = CompressToNEMZ(fullFolderPath, filePath, ref strError);
			if (retA)
				DeleteDir(fullFolderPath, ref strError);

			saveFile.FilePathNEMZ = filePath;
			return retA;
		}

		/// <summary>
		/// Before the recursive delete, files in each immediate subdirectory have their read-only
		/// attribute replaced with Normal. A path that does not exist counts as success.
		/// </summary>
		public static bool DeleteDir(string strPath, ref string strError)
		{
			try
			{
				DirectoryInfo info = new DirectoryInfo(strPath);
				if (info.Exists)
				{
					foreach (var dir in info.GetDirectories())
						foreach (var file in dir.GetFiles())
							if ((file.Attributes & FileAttributes.ReadOnly) > 0)
								file.Attributes = FileAttributes.Normal;
					info.Delete(true);
				}
			}
			catch (Exception ex)
			{
				strError = ex.Message;
				return false;
			}
			return true;
		}

		/// <summary>
		/// The destination path is wrapped in DirectoryInfo only to reach its Parent, which is
		/// created when absent. The copy then overwrites any existing file.
		/// </summary>
		public static bool FileCopy(string strSrcFilePath, string strDesFilePath, ref string strError)
		{
			DirectoryInfo info = new DirectoryInfo(strDesFilePath);

			if (!info.Parent.Exists)
			{
				try
				{
					info.Parent.Create();
				}
				catch (Exception ex)
				{
					strError = ex.Message;
					return false;
				}
			}

			if (strSrcFilePath == string.Empty || strDesFilePath == string.Empty)
			{
				strError = ("서버 경로 생성 에러");
				return false;
			}
			try
			{
				File.Copy(strSrcFilePath, strDesFilePath, true);
			}
			catch (Exception ex)
			{
				strError = ex.Message;
				return false;
			}
			return true;
		}
		/// <summary>
		/// Wraps Xfn.IsValidLicense and discards the module name and line strings it fills,
		/// exposing only the license type. The save methods also treat a Trial type as unlicensed
		/// when this returns true.
		/// </summary>
		public static bool IsValidLicense(ref eLicenseType licenseType)
		{
			string moduleName = "";
			string lineHead = "";
			string lineTail = "";

			return Xfn.IsValidLicense(ref licenseType, ref moduleName, ref lineHead, ref lineTail);
		}
	}

}

namespace MiteRia.Utils {
	using System;
	using System.IO;
	using System.Threading;

	/// <summary>
	/// Static file helpers. Most of them report failure through their return value instead of
	/// throwing.
	/// </summary>
	internal class Archivos {
		public static byte[] convierteArchivoAByteArray(string ruta) {
			return File.ReadAllBytes(ruta);
		}

		public static void eliminaArchivo(string ruta) {
			if (File.Exists(ruta)) {
				File.Delete(ruta);
			}
		}

		/// <summary>
		/// Verifica que el archivo corresponda a la extensión indicada. No valida que el archivo exista.
		/// </summary>
		/// <param name="rutaArchivo"></param>
		/// <param name="extension"> sin punto al principio (ejemplo: "pdf")</param>
		/// <returns></returns>
		public static bool esTipoArchivoCorrecto(string rutaArchivo, string extension) {
			if (string.IsNullOrEmpty(rutaArchivo)) {
				return false;
			}
			try {
				// The comparison ignores case, so "PDF" matches "pdf". A path without an extension
				// gives "" and fails. An ArgumentException from an invalid path counts as a
				// mismatch.
				return Path.GetExtension(rutaArchivo).Equals("." + extension, StringComparison.OrdinalIgnoreCase);
			}
			catch (ArgumentException) {
				return false;
			}
		}

		/// <summary>
		/// Valida que el archivo exista y corresponda a la extension indicada
		/// </summary>
		/// <param name="rutaArchivo"></param>
		/// <param name="extension">sin punto al principio (ejemplo: "pdf")</param>
		/// <returns></returns>
		public static bool esTipoArchivoCorrectoYExiste(string rutaArchivo, string extension) {
			return esTipoArchivoCorrecto(rutaArchivo, extension) && File.Exists(rutaArchivo);
		}

		public static string leeArchivo(string pathFile, ref string msError) {
			string data = "";
			try {
				using (StreamReader sr = new StreamReader(pathFile)) {
					data = sr.ReadToEnd();
					sr.Close();
				}
				return data;
			}
			catch (Exception ex) {
				// The failure reaches the caller only through msError. The "" returned is
				// indistinguishable from the content of an empty file.
				msError = string.Format("Error al leer el archivo <{0}>:{1}{2}", Path.GetFileName(pathFile), Environment.NewLine, ex.Message);
				return "";
			}
			finally {
				data = null;
			}
		}

		public static bool IsCreated(String pRutaArch) {
			try {

				// FileShare.None succeeds only while no other handle holds the file, so true means
				// the file exists and is not in use.
				using (File.Open(pRutaArch, FileMode.Open, FileAccess.Read, FileShare.None)) {
					// You can now use the file safely. The using-statement will close it.
					return true;
				}
			}
			catch (Exception) {
				return false;
			}
		}

		public static bool IsReady(String pRutaArchivo) {

			try {
				var usable = false;
				var start = DateTime.Now;
				// Polls every 3 seconds and gives up after just over one minute, so a file that
				// never appears blocks the caller for about that long.
				while (true) {

					if (IsCreated(pRutaArchivo)) {
						usable = true;
						break;
					}

					var elapsed = DateTime.Now - start;
					if (elapsed.TotalMinutes > 1) {
						usable = false;
						break;
					}

					Thread.Sleep(3000);
				}

				return usable;
			}
			catch (Exception) {
				return false;
			}
		}
		public static bool ByteArrayToFile(string _FileName, byte[] _ByteArray) {
			try {
				// Instancia y elimina un nuevo objeto FileStream, y se escriben unos bytes en el archivo.
				FileStream oFileStream = new FileStream(_FileName, FileMode.Create, FileAccess.Write);
				oFileStream.Write(_ByteArray, 0, _ByteArray.Length);
				oFileStream.Close();
				return true;
			}
			catch (Exception _Exception) {
				// Error
				Console.WriteLine("Exception caught in process: {0}", _Exception.ToString());
			}

			// error occured, return false
			return false;
		}
	}
}

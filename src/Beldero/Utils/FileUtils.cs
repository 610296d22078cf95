using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using Object=UnityEngine.Object;

namespace Beldero.Utils {
	
public static class FileUtils {
	// pstms: 'normalize_separator' if true, all '\' signs in 'dir' are converted into '/'
	public static string	StripFilename(string path, bool normalize_separator=false) {
	  	string dir = Path.GetDirectoryName(path);
	  	if (normalize_separator)
	  		dir = dir.Replace("\\", "/");
	  	if (dir != null && dir.Length > 0 && !dir.EndsWith("/") && !dir.EndsWith("\\"))
	  		dir += "/";
	  	return dir;
	  }
	public static string	StripExtension(string path) {
		string	dir, file;

		SplitPath(path, out dir, out file);
		return dir + file;
	}
	// file = result without an extension, ext = actual extension of the file
  	public static void		SplitPath(string path, out string dir, out string file, bool add_ext=false) {
  		string				ext;
  		SplitPath(path, out dir, out file, out ext);
  		if (add_ext)
  			file += ext;
  	}
	public static void 		SplitPath(string path, out string dir, out string file, out string ext) {
		if (string.IsNullOrEmpty(path)) {
		  	ext = string.Empty;
		   	file = string.Empty;
		   	dir = string.Empty;
			return;
		}
	 	ext = Path.GetExtension(path);
	  	file = Path.GetFileNameWithoutExtension(path);
	  	dir = Path.GetDirectoryName(path).Replace("\\", "/");
	  	if (dir.Length > 0 && !dir.EndsWith("/"))
	  		dir += "/";
	  }

	private static char[]	dir_separators = new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
	public static string	RelativePath(string absPath, string relTo) { // example RelativePath ("C:/Bla/bla/bla.cs", "C:/Bla/bla/bla2.cs"); obtain "../bla2.cs" NOT ("Bla/bla2.cs")
		// replaces parent directories with ".." (e.g. "C:/file.ext" in relation to "C:/Bla/file2.ext" => "../file.ext"

		string[]		absDirs = absPath.Split(dir_separators);
		string[]		relDirs = relTo.Split(dir_separators);

		// Get the shortest of the two paths 
		int				absC = absDirs.Length;
		int				relC = relDirs.Length;
		int				len = Math.Min(absC, relC);

		int				lastCommonRoot=-1; 
		for(int i=0; i < len; i++) {
			if (absDirs[i] != relDirs[i]) break;
			lastCommonRoot = i;
		}

		// If we didn't find a common prefix then return 'relTo' unchanged
		if (lastCommonRoot == -1)
		    return relTo;

		// Build up the relative path
		StringBuilder relativePath = new StringBuilder();
		// Get the extensions:'..' for absolute path
		for(int i=lastCommonRoot+1; i < absC; i++)
			if (absDirs[i].Length > 0)
				relativePath.Append("../");

		// Now add on the folders
		for(int i=lastCommonRoot+1; i < relC; i++) {
			relativePath.Append(relDirs[i]);
			if (i < relC-1)
				relativePath.Append("/");
		}

		return relativePath.ToString();
	} // public static string	RelativePath(string absPath, string relTo)

	public static void		EnsureDir(string path,  bool ignore_after_slash=true) {
		// path[/] always ends in '/' => directory
		if (path.EndsWith("/") || path.EndsWith("\\"))
			path = path.TrimEnd(new char[] {'/', '\\'});
		// path[last char != '/'] => file + EnsureDir => directory of the file <--> 'path' => directory
		else if (ignore_after_slash) 
			path = Path.GetDirectoryName(path);
		if (!string.IsNullOrEmpty(path) && !Directory.Exists(path))
			Directory.CreateDirectory(path);
	}


	public static void		CopyDirectory(string source, string target) { if (Directory.Exists(source)) CopyDirectory(new DirectoryInfo(source), new DirectoryInfo(target)); }
	public static void		CopyDirectory(DirectoryInfo source, DirectoryInfo target) {
		target.Create();
		foreach (DirectoryInfo di in source.GetDirectories())
			CopyDirectory(di, target.CreateSubdirectory(di.Name));
		foreach (FileInfo fi in source.GetFiles())
			fi.CopyTo(Path.Combine(target.FullName, fi.Name));
	}

	public static void		ClearDirectory(string path) { if (Directory.Exists(path)) ClearDirectory(new DirectoryInfo(path)); }
	public static void		ClearDirectory(DirectoryInfo directory) {
		foreach (FileInfo file in directory.GetFiles())
			file.Delete();
		foreach (DirectoryInfo subDirectory in directory.GetDirectories())
			subDirectory.Delete(true);
	}
	#region Resources
	public static T					LoadResource<T>(string resources_path) where T : Object { return Resources.Load<T>(resources_path); }
 	public static IList<T>			LoadResources<T>(string resources_path) where T : Object { return Resources.LoadAll<T>(resources_path); }
	#endregion
 } // public static class FileUtils
} // namespace Beldero.Utils

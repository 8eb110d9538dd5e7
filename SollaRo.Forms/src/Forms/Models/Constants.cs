/*
 * Holds, as static read-only strings, a folder name and the file names of minified jQuery and
 * Bootstrap scripts and stylesheets.
 */
namespace SollaRo.Forms.Models
{
	public class Constants
	{
		public class URL
		{
			public static readonly string kFolderNameHtmlScripts = "HtmlScripts";
			public static readonly string kFileNameJQuery = "jquery.min.js";
			public static readonly string kFileNameBootstrapJs = "bootstrap.min.js";
			public static readonly string kFileNameBootstrapCss = "bootstrap.min.css";
			public static readonly string kFileNameBootstrapCssTheme = "bootstrap-theme.min.css";
		}
	}
}

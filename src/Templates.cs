/*
 * Loads an email template text file named after the key, from the web template folder during a
 * request, from a caller-given folder otherwise, or from beside the executing assembly for
 * services.
 */
using System;
using System.IO;
using System.Reflection;
using System.Web;

namespace SELMELIN.Utilities
{
    public static class Templates
    {
        public static string GetEmailTemplate(string key, bool fromService=false, string TemplatePath="")
        {
            if (!fromService)
            {
                // Outside a request the key is appended directly to TemplatePath, which therefore
                // needs its trailing separator.
                if (HttpContext.Current != null)
                    return File.ReadAllText(HttpContext.Current.Server.MapPath("~/Content/Templates/Email_Templates/") + key + ".txt");
                else
                    return File.ReadAllText(TemplatePath + key + ".txt");
            }
            else
            {
                var assemblyFolder = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
                var storagePath = Path.Combine(assemblyFolder, "Content/Email_Templates/" + key + ".txt");
                var storageFile = new Uri(storagePath).LocalPath;


                return File.ReadAllText(storageFile);
            }
        }
    }


}

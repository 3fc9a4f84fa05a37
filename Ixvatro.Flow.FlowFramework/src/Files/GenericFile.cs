/*
 * Represents a bundle file whose content can be supplied in memory through StaticText instead of
 * being read from disk. Text returns only StaticText. The SHA1 override hashes the UTF-8 bytes of
 * StaticText when present and otherwise defers to the base calculation.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Ixvatro.Utility.Files;

namespace Ixvatro.Flow.FlowFramework.Files
{
	/// <summary>
	/// Represents a Framework file that is part of a Bundle.
	/// </summary>
	public class GenericFile : FileBase, ITextFile
	{
		public BundleFile ParentBundleFile {get;set;}

        public string StaticText { get; set; }

        public bool HasStaticText { get { return !String.IsNullOrEmpty(StaticText); } }

        public string Text { get { return StaticText; } }

	    public GenericFile ()
		{
			FilePath = string.Empty;
		}

		public GenericFile (string path)
		{
			FilePath = path;
		}

        protected override byte[] CalculateSha1Hash()
        {
            if (HasStaticText)
            {
                // Up to ten attempts are made, and each exception is swallowed. If all of them
                // fail, an empty array is returned.
                const int iterations = 10;

                for (int i = 0; i < iterations; i++)
                {
                    try
                    {
                        return SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(StaticText));
                    }
                    catch (Exception) { }
                }

                return new byte[0];
            }

            return base.CalculateSha1Hash();
        }
	}
}

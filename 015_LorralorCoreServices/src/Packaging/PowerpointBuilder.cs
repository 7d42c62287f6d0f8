/*
 * Builds presentation packages on top of PackageBuilder, optionally starting from a template file
 * or stream. AddSlide takes a slide part, deep-copies it into this package if it belongs to
 * another one, relates it to the main presentation part and appends a matching sldId entry to that
 * part's slide list. OnRelationshipCopy steers those deep copies so that shared parts such as
 * layouts, masters and themes that already exist here are reused. DocumentPart finds the main
 * presentation part through the package-level officeDocument relationship.
 */
using System;
using System.IO.Packaging;

namespace Lorralor.Core.Services.Packaging
{
	/// <summary>
	/// Provides a set of static methods and properties for work with PowerPoint packages.
	/// </summary>
	public sealed class PowerpointBuilder : PackageBuilder
	{
		/// <summary>
		/// Relationship types whose targets are shared across slides; the copy logic below reuses
		/// an existing target part only for these types.
		/// </summary>
		private static readonly string[] m_RelationshipsToRetain = 
			new string[] {
				"http://schemas.openxmlformats.org/presentationml/2006/main",
				"http://schemas.openxmlformats.org/officeDocument/2006/relationships/slideLayout",
				"http://schemas.openxmlformats.org/officeDocument/2006/relationships/slideMaster",
				"http://schemas.openxmlformats.org/officeDocument/2006/relationships/theme",
				"http://schemas.openxmlformats.org/officeDocument/2006/relationships/viewProps",
				"http://schemas.openxmlformats.org/officeDocument/2006/relationships/extended-properties",
				"http://customschemas.google.com/relationships/presentationmetadata",
				"http://schemas.openxmlformats.org/officeDocument/2006/relationships/presProps",
				"http://schemas.openxmlformats.org/officeDocument/2006/relationships/tableStyles",
				"http://schemas.openxmlformats.org/package/2006/relationships/metadata/core-properties"
				};

		public PowerpointBuilder()
		{
		}

		public PowerpointBuilder(string templateFileName)
		{
			InitializeFromTemplate(templateFileName);
		}

		public PowerpointBuilder(System.IO.Stream templateStream)
		{
			InitializeFromTemplate(templateStream);
		}

		protected override void OnRelationshipCopy(RelationshipCopyEventArgs args)
		{
			// Array.Exists with the string Equals method group makes an exact, case-sensitive
			// match; both tests must pass, so a master or theme missing from this package is still
			// copied.
			if (Array.Exists(m_RelationshipsToRetain, args.Relationship.RelationshipType.Equals) && base.Package.PartExists(args.AbsoluteTargetUri))
			{
				args.UseTargetIfExists = true;
			}
			// The flag is set before delegating so the base handler sees it.
			base.OnRelationshipCopy(args);
		}

		/// <summary>
		/// Adds the specified slide to the PowerPoint document.
		/// </summary>
		/// <param name="slide">A <see cref="PackagePart"/> object that represents the slide to add.</param>
		public PackagePart AddSlide(PackagePart slide)
		{
			if (slide == null)
			{
				throw new ArgumentNullException("slide");
			}
			// Reference comparison: a part from any other Package instance is deep-copied to the
			// same URI, and the copy is what gets linked below.
			if (slide.Package != base.Package)
			{
				slide = this.CopyPartDeep(slide, slide.Uri, false);
			}
			// DocumentPart resolves the relationship on every get, so it is read once into a
			// local.
			PackagePart documentPart = this.DocumentPart;
			// For example, /ppt/presentation.xml and /ppt/slides/slide3.xml give
			// slides/slide3.xml.
			Uri relativeUri = PackUriHelper.GetRelativeUri(documentPart.Uri, slide.Uri);
			// The Id of this new relationship is what the sldId entry below points at.
			PackageRelationship packageRelationship = documentPart.CreateRelationship(relativeUri, TargetMode.Internal, "http://schemas.openxmlformats.org/officeDocument/2006/relationships/slide");
			System.Xml.XmlDocument document = new System.Xml.XmlDocument();
			// A null resolver stops loading from fetching any external DTDs or entities.
			document.XmlResolver = null;
			using (System.IO.Stream stream = documentPart.GetStream(System.IO.FileMode.Open, System.IO.FileAccess.Read))
			{
				document.Load(stream);
			}
			System.Xml.XmlNamespaceManager manager = new System.Xml.XmlNamespaceManager(document.NameTable);
			manager.AddNamespace("p", "http://schemas.openxmlformats.org/presentationml/2006/main");
			// Precondition: the presentation XML must already contain p:sldIdLst, or the loop
			// below fails on a null element.
			System.Xml.XmlElement element = (System.Xml.XmlElement)document.SelectSingleNode("/p:presentation/p:sldIdLst", manager);
			// New ids stay above 256: an empty list gives 257, and existing ids 256 and 300 give
			// 301.
			int num = 0x100;
			System.Xml.XmlElement element2 = null;
			foreach (System.Xml.XmlElement element3 in element.GetElementsByTagName("sldId", "http://schemas.openxmlformats.org/presentationml/2006/main"))
			{
				int num2 = System.Xml.XmlConvert.ToInt32(element3.GetAttribute("id"));
				if (num2 > num)
				{
					num = num2;
				}
			}
			element2 = document.CreateElement("p", "sldId", "http://schemas.openxmlformats.org/presentationml/2006/main");
			element2.SetAttribute("id", System.Xml.XmlConvert.ToString(num + 1));
			// This overload puts the attribute in the relationships namespace, so it is distinct
			// from the plain id set above.
			element2.SetAttribute("id", "http://schemas.openxmlformats.org/officeDocument/2006/relationships", packageRelationship.Id);
			// Appending last places the new slide at the end of the presentation order.
			element.AppendChild(element2);
			// FileMode.Create replaces the part's content, so no bytes from the old, longer XML
			// remain.
			using (System.IO.Stream stream2 = documentPart.GetStream(System.IO.FileMode.Create, System.IO.FileAccess.Write))
			{
				System.Xml.XmlWriter w = System.Xml.XmlWriter.Create(stream2);
				document.WriteTo(w);
				// Closing flushes the writer before the stream is disposed; without it the written
				// XML may be incomplete.
				w.Close();
			}
			// The returned part always lives in this package, so it is the copy when the argument
			// came from elsewhere.
			return slide;
		}

		/// <summary>
		/// Gets the document part of this package.
		/// </summary>
		public PackagePart DocumentPart
		{
			get
			{
				return PackageBuilder.GetTargetPartFromRelationshipType(base.Package, "http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument");
			}
		}

		/// <summary>
		/// DocumentRelationType and OfficeDocumentRelationshipType hold the same string.
		/// </summary>
		public const string SlideRelationshipType = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/slide";
		public const string DocumentRelationType = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument";
		public const string PresentationMlXmlns = "http://schemas.openxmlformats.org/presentationml/2006/main";
		public const string OfficeXmlRelationshipXmlns = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
		public const string ChartRelationshipType = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/chart";
		public const string PackageRelationshipType = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/package";
		public const string OfficeDocumentRelationshipType = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument";
	}
}

using System;
using System.IO.Packaging;

namespace Lorralor.Core.Services.Packaging
{
	/// <summary>
	/// Provides information about the source relationship and target part for an event that occurs when copying a PackagePart.
	/// </summary>
	public sealed class RelationshipCopyEventArgs : EventArgs
	{
		internal RelationshipCopyEventArgs(PackageRelationship relationship)
		{
			m_Relationship = relationship;
			// The relationship target is relative to its source part, so it is resolved into an
			// absolute part URI here; a handler may substitute another one.
			m_AbsoluteTargetUri = PackUriHelper.ResolvePartUri(relationship.SourceUri, relationship.TargetUri);

		}

		/// <summary>
		/// Gets the source relationship.
		/// </summary>
		public PackageRelationship Relationship
		{
			get { return m_Relationship; }
		}

		/// <summary>
		/// Gets the source part
		/// </summary>
		public PackagePart SourcePart
		{
			// The part is looked up in the relationship's own package on each access, so this is
			// always the source-side part, never the copy.
			get { return m_Relationship.Package.GetPart(m_Relationship.SourceUri); }
		}

		/// <summary>
		/// Gets or sets an alternate absolute target URI.
		/// </summary>
		public Uri AbsoluteTargetUri
		{
			get { return m_AbsoluteTargetUri; }
			set { m_AbsoluteTargetUri = value; }
		}

		/// <summary>
		/// Gets or sets a Boolean value that indicates whether if a part exists in the destination package at the target URI, it should be used.
		/// </summary>
		public bool UseTargetIfExists
		{
			get { return m_UseTargetIfExists; }
			set { m_UseTargetIfExists = value; }
		}

		/// <summary>
		/// Gets or sets a Boolean value that indicates whether to cancel the relationship copy.
		/// </summary>
		public bool Cancel
		{
			get { return m_Cancel; }
			set { m_Cancel = value; }
		}


		private PackageRelationship m_Relationship;
		private bool m_Cancel;
		/// <summary>
		/// When true and a part already exists at AbsoluteTargetUri in the destination, that part
		/// is linked instead of being copied.
		/// </summary>
		private bool m_UseTargetIfExists;
		private Uri m_AbsoluteTargetUri;
	}
}

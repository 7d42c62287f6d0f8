using System;
using System.IO.Packaging;

namespace Lorralor.Core.Services.Packaging
{
	/// <summary>
	/// Provides information for an event that occurs when a PackagePart is copied.
	/// </summary>
	public sealed class PartCopyEventArgs : EventArgs
	{
		/// <summary>
		/// Source and destination are fixed at construction; only Handled can change afterwards.
		/// </summary>
		private PackagePart m_SourcePart;
		private PackagePart m_DestinationPart;
		private bool m_Handled;

		/// <summary>
		/// Initializes a new instance of the PartCopyEventArgs class.
		/// </summary>
		/// <param name="sourcePart">Provides the source part.</param>
		/// <param name="destinationPart">provides the destination part.</param>
		public PartCopyEventArgs(PackagePart sourcePart, PackagePart destinationPart)
		{
			m_SourcePart = sourcePart;
			m_DestinationPart = destinationPart;
		}

		/// <summary>
		/// Gets or sets a Boolean value indicating whether the part has been copied by the caller.
		/// </summary>
		public bool Handled
		{
			// A handler sets this to true after copying the part itself, signalling that the
			// default copy is not required.
			get { return m_Handled; }
			set { m_Handled = value; }
		}

		/// <summary>
		/// Gets the PackagePart being copied.
		/// </summary>
		public PackagePart SourcePart
		{
			get { return m_SourcePart; }
		}

		/// <summary>
		/// Gets the destination PackagePart.
		/// </summary>
		public PackagePart DestinationPart
		{
			get { return m_DestinationPart; }
		}
	}
}

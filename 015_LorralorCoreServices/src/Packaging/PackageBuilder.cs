/*
 * Builds an Open Packaging Conventions package entirely in memory, optionally seeded from a
 * template package, and later writes it to a file or stream. Copying is recursive.
 * CreateRelationship works out where a relationship points, raises RelationshipCopy, recreates the
 * relationship here and calls CopyPartDeep. CopyPartDeep creates the part, walks that part's own
 * relationships the same way and finally copies its bytes through CopyPartShallow, which raises
 * PartCopy. A per-copy dictionary from source part URI to destination URI ties the recursion
 * together, so a part reached by several relationships is copied once. GetUniqueUri resolves name
 * clashes, and PartsHaveEqualContent compares parts by SHA-1 hash.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Globalization;
using Lorralor.Core.Logging;


namespace Lorralor.Core.Services.Packaging
{
    public class PackageBuilder : IDisposable
    {
        /// <summary>
        /// Used by the constructors that take no CompressionOption argument.
        /// </summary>
        public const CompressionOption DefaultCompression = CompressionOption.SuperFast;

        /// <summary>
        /// Backing delegates for the public PartCopy and RelationshipCopy events; OnPartCopy and
        /// OnRelationshipCopy invoke them only when at least one handler is attached.
        /// </summary>
        private event EventHandler<PartCopyEventArgs> _partCopy;
        private event EventHandler<RelationshipCopyEventArgs> _relationshipCopy;

        /// <summary>
        /// Splits a part name into a prefix ending in a character that is neither a digit nor a
        /// dot, a run of digits and any trailing extensions, so GetUniqueUri can count upward; for
        /// "/word/media/image1.png" it gives prefix "/word/media/image", number "1" and suffix
        /// ".png". The pattern is not anchored, so Match takes the first place it fits.
        /// </summary>
        private static readonly Regex DuplicateNameRegEx = new Regex(
            @"(?<prefix>.+[^0-9\.0-9]+)(?<number>[0-9]+)(?<suffix>\.[^\.]+)*",
            RegexOptions.ExplicitCapture | RegexOptions.Compiled | RegexOptions.CultureInvariant);


        /// <summary>
        /// Same shape without the digit group; GetUniqueUri uses it only when DuplicateNameRegEx
        /// finds no number, to place a random number between the prefix and suffix groups.
        /// </summary>
        private static readonly Regex RandomNameRegEx = new Regex(
            @"(?<prefix>.+[^0-9\.0-9]+)(?<suffix>\.[^\.]+)*",
            RegexOptions.ExplicitCapture | RegexOptions.Compiled | RegexOptions.CultureInvariant);


        /// <summary>
        /// Holds the zip bytes of the package being built; it lives for the whole builder and is
        /// reused when WriteTo closes and reopens the package.
        /// </summary>
        private MemoryStream _memoryStream;
        /// <summary>
        /// Created lazily by ComputeHash and kept for later hashes while the algorithm reports that
        /// it can be reused.
        /// </summary>
        private HashAlgorithm _shaCrypto;
        /// <summary>
        /// Opened read-write over _memoryStream; WriteTo sets it to null only while the bytes are
        /// copied out and then reopens it.
        /// </summary>
        private Package _package;
        /// <summary>
        /// Backs the Compression property.
        /// </summary>
        private CompressionOption compression;


        public PackageBuilder()
            : this(PackageBuilder.DefaultCompression)
        {
        }

        /// <summary>
        /// Starts with an empty in-memory package; parts arrive later through
        /// InitializeFromTemplate or CopyPartDeep.
        /// </summary>
        public PackageBuilder(CompressionOption compression)
        {
            this.compression = compression;

            this.Initialize();
        }

        public PackageBuilder(string templateFileName)
            : this(templateFileName, PackageBuilder.DefaultCompression)
        {
        }

        public PackageBuilder(string templateFileName, CompressionOption compression)
        {
            this.compression = compression;

            this.Initialize();

            // The template is opened read-only just for the copy and is closed by the using block
            // when the copy ends, including after a failure.
            using (Package templatePackage = Package.Open(templateFileName, FileMode.Open, FileAccess.Read))
            {
                this.InitializeFromTemplate(templatePackage);
            }
        }

        public PackageBuilder(Stream templateStream, CompressionOption compression)
        {
            this.compression = compression;

            this.Initialize();

            // The template package is opened read-only over the given stream and closed again once
            // its content has been copied.
            using (Package templatePackage = Package.Open(templateStream, FileMode.Open, FileAccess.Read))
            {
                this.InitializeFromTemplate(templatePackage);
            }
        }

        public PackageBuilder(Package templatePackage, CompressionOption compression)
        {
            this.compression = compression;

            this.Initialize();

            // Unlike the file and stream overloads, this one does not close the template package;
            // its lifetime stays with the caller.
            this.InitializeFromTemplate(templatePackage);
        }

        ///<summary>
        /// Creates the memory stream backing the package.
        ///</summary>
        private void Initialize()
        {
            try
            {
                Log<PackageBuilder>.Debug("Creating the memory-mapped stream backing the package file.");
                // FileMode.Create on an empty MemoryStream starts a new empty package, and every
                // later copy writes into it.
                this._memoryStream = new MemoryStream();
                this._package = Package.Open(this._memoryStream, FileMode.Create, FileAccess.ReadWrite);
            }
            catch (Exception ex)
            {
                Log<PackageBuilder>.Error("Could not initialize the memory-mapped stream backing the package file.", ex);
                // The exception is rethrown after logging, so a constructor that reaches this
                // point fails and no builder is returned.
                throw;
            }
        }

        /// <summary>
        /// Copies every package-level relationship of the template into this package, and through
        /// CreateRelationship every part those relationships lead to. Template parts that no
        /// package-level relationship reaches, directly or indirectly, are not copied.
        /// </summary>
        public virtual void InitializeFromTemplate(Package templatePackage)
        {
            //copy all parts and relationships from the template package
            PackagePart targetPackagePart = null;

            try
            {
                Log<PackageBuilder>.Debug("Intialize a new instance of the packageWrapper record from an existing package.");
                // With targetPackagePart null and a base of "/", CreateRelationship adds each
                // relationship at package level and uses the resolved absolute part URIs
                // unchanged.
                Uri packageBaseUri = new Uri("/", UriKind.Relative);
                // One mapping is shared by all top-level relationships and their nested copies. A
                // part reached several times is therefore created once, and later relationships
                // point at that same copy.
                Dictionary<Uri, Uri> copyPartMapping = new Dictionary<Uri, Uri>();

                foreach (PackageRelationship relationship in templatePackage.GetRelationships())
                {
                    this.CreateRelationship(copyPartMapping, targetPackagePart, relationship, packageBaseUri);
                }
            }
            catch (Exception ex)
            {
                Log<PackageBuilder>.Error("Failed to intialize a new instance of the packageWrapper record from an existing package.", ex);
                throw;
            }
        }

        /// <summary>
        /// Opens the file read-only and delegates to the Package overload; errors while opening are
        /// logged and rethrown just like copy errors.
        /// </summary>
        public virtual void InitializeFromTemplate(string templateFileName)
        {
            try
            {
                using (Package templatePackage = Package.Open(templateFileName, FileMode.Open, FileAccess.Read))
                {
                    this.InitializeFromTemplate(templatePackage);
                }
            }
            catch (Exception ex)
            {
                Log<PackageBuilder>.Error("Failed to intialize a new instance of the packageWrapper record from an existing package.", ex);
                throw;
            }
        }

        /// <summary>
        /// Stream counterpart of the file overload, with the same open, delegate, close and rethrow
        /// behaviour.
        /// </summary>
        public virtual void InitializeFromTemplate(Stream templatePackageStream)
        {
            try
            {
                using (Package templatePackage = Package.Open(templatePackageStream, FileMode.Open, FileAccess.Read))
                {
                    this.InitializeFromTemplate(templatePackage);
                }
            }
            catch (Exception ex)
            {
                Log<PackageBuilder>.Error("Failed to intialize a new instance of the packageWrapper record from an existing package.", ex);
                throw;
            }
        }

        /// <summary>
        /// Lets handlers inspect or change the RelationshipCopyEventArgs before the relationship is
        /// recreated. An exception from a handler is logged and rethrown, which aborts the copy in
        /// progress.
        /// </summary>
        protected virtual void OnRelationshipCopy(RelationshipCopyEventArgs args)
        {
            try
            {
                if (this._relationshipCopy != null)
                {
                    Log<PackageBuilder>.Debug("Build the uri for the target part from the source part relationship.");
                    this._relationshipCopy(this, args);
                }
            }
            catch (Exception ex)
            {
                Log<PackageBuilder>.Error("Failed to execute the events of copying a relationship of a package part.", ex);
                throw;
            }
        }

        /// <summary>
        /// Recreates one relationship on destinationPart, keeping its Id, type and target mode, and
        /// deep-copies the part it targets, with URIs resolved relative to destinationPart. A fresh
        /// mapping is used, so nothing from earlier copies is reused. It returns null when a
        /// handler cancels or when the target part already exists here.
        /// </summary>
        public PackageRelationship CopyRelationship(PackagePart destinationPart, PackageRelationship relationship)
        {
            try
            {
                return this.CreateRelationship(new Dictionary<Uri, Uri>(), destinationPart, relationship, destinationPart.Uri);
            }
            catch (Exception ex)
            {
                Log<PackageBuilder>.Error("Failed to copy a relationship.", ex);
                throw;
            }
        }

        /// <summary>
        /// Mirrors each relationship of sourcePart onto targetPart. CopyPartDeep calls it after
        /// creating the target part so the relationships have an owner, and each call may recurse
        /// further through CreateRelationship.
        /// </summary>
        private void CreateRelationshipsDeep(Dictionary<Uri, Uri> copyPartMapping, PackagePart sourcePart, PackagePart targetPart)
        {
            try
            {
                foreach (PackageRelationship r in sourcePart.GetRelationships())
                {
                    this.CreateRelationship(copyPartMapping, targetPart, r, targetPart.Uri);
                }
            }
            catch (Exception ex)
            {
                Log<PackageBuilder>.Error("Failed to create the source part relationships.", ex);
                throw;
            }
        }

        /// <summary>
        /// The sourcePart parameter is the part in this package that will own the new relationship,
        /// or null for a package-level one. targetBaseUri is the URI that new targets are resolved
        /// against and made relative to.
        /// </summary>
        private PackageRelationship CreateRelationship(
            Dictionary<Uri, Uri> copyPartMapping, PackagePart sourcePart, PackageRelationship relationship, Uri targetBaseUri)
        {
            try
            {
                Log<PackageBuilder>.Debug("Build the uri for the target part from the source part relationship.");

                // Absolute URI of the part the relationship points at inside the package it came
                // from; it is the key used in copyPartMapping and the part later read for copying.
                Uri relationshipSourcePartUri = PackUriHelper.ResolvePartUri(relationship.SourceUri, relationship.TargetUri);

                RelationshipCopyEventArgs args = new RelationshipCopyEventArgs(relationship);
                Uri absoluteTargetUri;

                // A part already copied during this run keeps its destination URI, and
                // UseTargetIfExists stops it from being renamed away from that copy.
                if (copyPartMapping.TryGetValue(relationshipSourcePartUri, out absoluteTargetUri))
                {
                    args.UseTargetIfExists = true;
                }
                else
                {
                    // Otherwise the target keeps the same relative path, resolved from the new
                    // base; for example, base "/word/document.xml" and target "media/image1.png"
                    // give "/word/media/image1.png".
                    absoluteTargetUri = PackUriHelper.ResolvePartUri(targetBaseUri, relationship.TargetUri);
                }

                args.AbsoluteTargetUri = absoluteTargetUri;

                this.OnRelationshipCopy(args);

                Log<PackageBuilder>.Debug("Create the source part relationship.");

                // A cancelled copy returns null before anything is created, so neither the
                // relationship nor its target part appears in this package.
                if (args.Cancel)
                {
                    return null;
                }

                // The URI is read back because a handler may have replaced it; unless reuse was
                // requested, GetUniqueUri resolves any clash with an existing part.
                absoluteTargetUri = args.AbsoluteTargetUri;
                if (!args.UseTargetIfExists)
                {
                    absoluteTargetUri = GetUniqueUri(absoluteTargetUri);
                }

                Uri newRelativeUri;

                // Package-level relationships use the absolute part URI, while part-level ones are
                // stored relative to the owning part; for example, base "/word/document.xml" and
                // target "/word/media/image2.png" give "media/image2.png".
                if (targetBaseUri.ToString() == "/")
                {
                    newRelativeUri = absoluteTargetUri;
                }
                else
                {
                    newRelativeUri = PackUriHelper.GetRelativeUri(targetBaseUri, absoluteTargetUri);
                }

                PackageRelationship targetRelationship;
                // The Id, type and target mode are carried over unchanged, so content that refers
                // to the relationship by Id still finds it once the bytes are copied.
                if (sourcePart == null)
                {
                    targetRelationship = this._package.CreateRelationship(newRelativeUri, relationship.TargetMode, relationship.RelationshipType, relationship.Id);
                }
                else
                {
                    targetRelationship = sourcePart.CreateRelationship(newRelativeUri, relationship.TargetMode, relationship.RelationshipType, relationship.Id);
                }

                // When the target part already exists, as with a reused mapping entry, only the
                // relationship is added and the method returns null without copying the part
                // again. Otherwise the source part is deep-copied under the new URI.
                if (this._package.PartExists(absoluteTargetUri))
                {
                    return null;
                }

                PackagePart sourcePackagePart = relationship.Package.GetPart(relationshipSourcePartUri);

                this.CopyPartDeep(copyPartMapping, sourcePackagePart, absoluteTargetUri);

                Log<PackageBuilder>.Debug("Created a relationship for the package part [ID:={0}].", targetRelationship.Id);

                return targetRelationship;
            }
            catch (Exception ex)
            {
                Log<PackageBuilder>.Error("Failed to create relationship.", ex);
                throw;
            }
        }

        /// <summary>
        /// Gives handlers a chance to copy the part content themselves; setting Handled skips the
        /// default byte copy in CopyPartShallow.
        /// </summary>
        protected virtual void OnPartCopy(PartCopyEventArgs args)
        {
            try
            {
                if (this._partCopy != null)
                {
                    Log<PackageBuilder>.Debug("Execute the event of copying the part.");
                    this._partCopy(this, args);
                }
            }
            catch (Exception ex)
            {
                Log<PackageBuilder>.Error("Failed to execute the event of copying the part.", ex);
                throw;
            }
        }

        /// <summary>
        /// Copies a part together with every part it reaches. When destinationUri is taken,
        /// overwrite deletes the existing part first; otherwise GetUniqueUri picks a new name, such
        /// as "/word/media/image2.png" for a taken "/word/media/image1.png" if that name is free.
        /// The returned part carries the URI that was actually used.
        /// </summary>
        public PackagePart CopyPartDeep(PackagePart sourcePart, Uri destinationUri, bool overwrite)
        {
            try
            {
                if (this._package.PartExists(destinationUri))
                {
                    if (overwrite)
                    {
                        this._package.DeletePart(destinationUri);
                    }
                    else
                    {
                        destinationUri = GetUniqueUri(destinationUri);
                    }
                }

                // Each call starts a new mapping, so parts copied by earlier calls are not shared
                // and may be copied again under new names.
                return this.CopyPartDeep(new Dictionary<Uri, Uri>(), sourcePart, destinationUri);
            }
            catch (Exception ex)
            {
                Log<PackageBuilder>.Error("Failed to execute copying a given part.", ex);
                throw;
            }
        }

        private PackagePart CopyPartDeep(Dictionary<Uri, Uri> copyPartMapping, PackagePart sourcePart, Uri destinationUri)
        {
            try
            {
                // The mapping entry is added before the part's relationships are walked. A
                // relationship that leads back to this part, directly or through a cycle, then
                // finds it in the mapping and stops instead of recursing forever. Adding a source
                // URI that is already mapped makes Dictionary.Add throw ArgumentException.
                copyPartMapping.Add(sourcePart.Uri, destinationUri);

                // The part is created first, with the source content type and the current
                // compression, because relationships need an existing owner; its relationships are
                // copied next and its bytes last.
                PackagePart destinationPackagePart = this._package.CreatePart(
                    destinationUri, sourcePart.ContentType, compression);

                this.CreateRelationshipsDeep(copyPartMapping, sourcePart, destinationPackagePart);

                this.CopyPartShallow(sourcePart, destinationPackagePart);

                Log<PackageBuilder>.Debug("Copied the given part [URI:={0}].", destinationPackagePart.Uri.OriginalString);

                return destinationPackagePart;
            }
            catch (Exception ex)
            {
                Log<PackageBuilder>.Error("Failed to execute copying a given part.", ex);
                throw;
            }
        }

        /// <summary>
        /// Copies only the bytes of one part, not its relationships. Both parts must be non-null;
        /// the checks throw ArgumentNullException, which the catch logs and rethrows.
        /// </summary>
        protected void CopyPartShallow(PackagePart sourcePart, PackagePart destinationPart)
        {
            //sanity checks
            try
            {
                if (sourcePart == null)
                {
                    throw new ArgumentNullException("sourcePart", "The source part cannot be null.");
                }
                else if (destinationPart == null)
                {
                    throw new ArgumentNullException("destinationPart", "The destination part cannot be null.");
                }

                PartCopyEventArgs args = new PartCopyEventArgs(sourcePart, destinationPart);
                this.OnPartCopy(args);
                if (args.Handled)
                {
                    return;
                }

                using (Stream sourceStream = sourcePart.GetStream(FileMode.Open, FileAccess.Read))
                {
                    // FileMode.Create truncates any existing content of the destination part
                    // before the copy.
                    using (Stream destinationStream = destinationPart.GetStream(FileMode.Create, FileAccess.Write))
                    {
                        CopyStream(sourceStream, destinationStream);
                    }
                }
            }
            catch (Exception ex)
            {
                Log<PackageBuilder>.Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Finds the first package-level relationship of the given type and returns the part it
        /// targets. With no such relationship it throws InvalidOperationException, and any further
        /// relationships of the same type are ignored.
        /// </summary>
        protected static PackagePart GetTargetPartFromRelationshipType(Package package, string relationshipType)
        {
            try
            {
                PackageRelationshipCollection relationshipCollection = package.GetRelationshipsByType(relationshipType);

                IEnumerator<PackageRelationship> enumerator = relationshipCollection.GetEnumerator();

                if (!enumerator.MoveNext())
                {
                    throw new InvalidOperationException("There are no relationships with the given type.");
                }

                PackageRelationship thumbnailRelationship = enumerator.Current;

                // Relationship targets are stored relative to their source, so they must be
                // resolved against SourceUri before GetPart can find the part.
                Uri thumbnailUri = PackUriHelper.ResolvePartUri(thumbnailRelationship.SourceUri, thumbnailRelationship.TargetUri);
                return package.GetPart(thumbnailUri);
            }
            catch (Exception)
            {
                throw;
            }
            
        }

        /// <summary>
        /// Looks up a relationship of sourcePart by its Id and returns the part it points at in the
        /// same package; a null part throws ArgumentNullException before any lookup.
        /// </summary>
        protected static PackagePart GetTargetPartFromRelationshipId(PackagePart sourcePart, string relationshipId)
        {
            try
            {
                //sanity checks
                if (sourcePart == null)
                {
                    throw new ArgumentNullException("sourcePart", "The source part cannot be null.");
                }


                PackageRelationship relationship = sourcePart.GetRelationship(relationshipId);
                Uri targetUri = PackUriHelper.ResolvePartUri(relationship.SourceUri, relationship.TargetUri);
                return sourcePart.Package.GetPart(targetUri);
            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// Part-level counterpart of the package overload: the first relationship of the given type
        /// on sourcePart decides the result.
        /// </summary>
        protected static PackagePart GetTargetPartFromRelationshipType(PackagePart sourcePart, string relationshipType)
        {
            try
            {
                PackageRelationshipCollection relationshipCollection = sourcePart.GetRelationshipsByType(relationshipType);

                IEnumerator<PackageRelationship> enumerator = relationshipCollection.GetEnumerator();

                if (!enumerator.MoveNext())
                {
                    throw new InvalidOperationException("There are no relationships with the given type.");
                }

                PackageRelationship thumbnailRelationship = enumerator.Current;

                Uri thumbnailUri = PackUriHelper.ResolvePartUri(thumbnailRelationship.SourceUri, thumbnailRelationship.TargetUri);
                return sourcePart.Package.GetPart(thumbnailUri);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Hashes the full content of a part with SHA-1. The algorithm object is cached in
        /// _shaCrypto and replaced only when none exists yet or it reports that it cannot be
        /// reused.
        /// </summary>
        private byte[] ComputeHash(PackagePart part)
        {
            try
            {
                if (this._shaCrypto == null || !this._shaCrypto.CanReuseTransform)
                {
                    this._shaCrypto = SHA1.Create();
                }

                byte[] result;
                using (Stream s = part.GetStream(FileMode.Open, FileAccess.Read))
                {
                    result = this._shaCrypto.ComputeHash(s);
                }

                return result;
            }
            catch (Exception ex)
            {
                Log<PackageBuilder>.Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Reports equal content when the SHA-1 hashes of both parts match byte for byte; both
        /// parts are read in full and may belong to different packages.
        /// </summary>
        public bool PartsHaveEqualContent(PackagePart part1, PackagePart part2)
        {
            try
            {
                byte[] hash1 = this.ComputeHash(part1);
                byte[] hash2 = this.ComputeHash(part2);

                // Both hashes come from SHA-1, so their lengths match and the loop compares each
                // of the 20 bytes.
                if (hash1.Length != hash2.Length)
                {
                    return false;
                }

                for (int i = 0; i < hash1.Length; i++)
                {
                    if (hash1[i] != hash2[i])
                    {
                        return false;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Log<PackageBuilder>.Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Returns destinationUri unchanged when no part has that name; otherwise it derives a new
        /// relative URI from the name's text.
        /// </summary>
        public Uri GetUniqueUri(Uri destinationUri)
        {
            if (destinationUri == null)
            {
                throw new ArgumentNullException("destinationUri");
            }

            try
            {
                Log<PackageBuilder>.Debug("Adding extensions to uri [URI:={0}].", destinationUri.OriginalString);
                if (destinationUri == null)
                {
                    throw new ArgumentNullException("destinationUri", "The destination uri is null.");
                }


                if (!this._package.PartExists(destinationUri))
                {
                    return destinationUri;
                }

                Uri result = null;

                string name = destinationUri.ToString();

                // Numbered names count upward until a free name is found, so
                // "/word/media/image1.png" tries "image2.png", then "image3.png" and so on. A
                // digit run too large for int makes int.Parse throw OverflowException, which is
                // logged and rethrown.
                Match duplicateMatch = DuplicateNameRegEx.Match(name);

                if (duplicateMatch.Success)
                {
                    string prefix = duplicateMatch.Groups["prefix"].Value;
                    string suffix = duplicateMatch.Groups["suffix"].Value;

                    int num = int.Parse(duplicateMatch.Groups["number"].Value, CultureInfo.CurrentCulture);

                    do
                    {
                        num++;
                        result = new Uri(prefix + num.ToString(CultureInfo.CurrentCulture) + suffix, UriKind.Relative);

                    }
                    while (this._package.PartExists(result));
                }
                else
                {
                    // A name without such a number gets one random non-negative int placed between
                    // the prefix and suffix groups; when RandomNameRegEx does not match either,
                    // the number is appended to the whole name. This branch makes a single attempt
                    // and does not call PartExists again.
                    Match randomNameMatch = RandomNameRegEx.Match(name);
                    Random random = new Random();
                    if (randomNameMatch.Success)
                    {
                        string prefix = randomNameMatch.Groups["prefix"].Value;
                        string suffix = randomNameMatch.Groups["suffix"].Value;

                        result = new Uri(
                            prefix + random.Next().ToString(CultureInfo.CurrentCulture) + suffix,
                            UriKind.Relative);
                    }
                    else
                    {
                        result = new Uri(name + random.Next().ToString(CultureInfo.CurrentCulture), UriKind.Relative);
                    }
                }

                Log<PackageBuilder>.Debug("Changing the target uri from [{0}] to [{1}] for relative URI.", destinationUri.OriginalString, result.OriginalString);

                return result;
            }
            catch (Exception ex)
            {
                Log<PackageBuilder>.Error(ex.Message, ex);
                throw;
            }
        }

        #region private members
        /// <summary>
        /// Copies source to target in 1024-byte blocks until Read returns 0; the last pass writes a
        /// zero-length block, which changes nothing. Neither stream is closed or repositioned here.
        /// </summary>
        private static void CopyStream(Stream source, Stream target)
        {
            try
            {
                const int bufferSize = 1024;

                byte[] buffer = new byte[bufferSize];

                int bytesRead;
                do
                {
                    bytesRead = source.Read(buffer, 0, bufferSize);
                    target.Write(buffer, 0, bytesRead);

                }
                while (bytesRead > 0);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion


        /// <summary>
        /// Saves the package to the specified file.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        public void WriteTo(string fileName)
        {
            try
            {
                // FileMode.Create replaces any existing file of the same name; the file is closed
                // when the using block ends, also after a failure.
                using (FileStream outFile = new FileStream(fileName, FileMode.Create))
                {
                    this.WriteTo(outFile);
                }
            }
            catch (Exception ex)
            {
                Log<PackageBuilder>.Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Saves the package to the specified stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        public void WriteTo(Stream stream)
        {
            try
            {
                // The package is closed, not just flushed, so the complete zip data sits in
                // _memoryStream before MemoryStream.WriteTo copies its entire content to the
                // target.
                this._package.Flush();

                this._package.Close();
                ((IDisposable)this._package).Dispose();
                this._package = null;

                this._memoryStream.Position = 0;
                this._memoryStream.WriteTo(stream);

                // The package is reopened read-write on the same memory stream, so the builder
                // stays usable after saving and WriteTo can be called again. If anything throws
                // between closing and reopening, _package stays null and the Package property
                // returns null.
                this._memoryStream.Position = 0;
                this._package = Package.Open(this._memoryStream, FileMode.Open, FileAccess.ReadWrite);
            }
            catch (Exception ex)
            {
                Log<PackageBuilder>.Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Occurs when a part needs to be copied from one package to another.
        /// </summary>
        public event EventHandler<PartCopyEventArgs> PartCopy
        {
            // The custom accessors forward subscriptions to the private event field that
            // OnPartCopy raises.
            add { this._partCopy += value; }
            remove { this._partCopy -= value; }
        }

        /// <summary>
        /// Occurs when a relationship part needs to be copied from one package to another.
        /// </summary>
        public event EventHandler<RelationshipCopyEventArgs> RelationshipCopy
        {
            // The custom accessors forward subscriptions to the private event field that
            // OnRelationshipCopy raises.
            add { this._relationshipCopy += value; }
            remove { this._relationshipCopy -= value; }
        }

        /// <summary>
        /// Gets the System.IO.Packaging.Package for the current package context. 
        /// </summary>
        /// <returns>The System.IO.Packaging.Package of the current package context or null 
        /// if the package doesn't exist.</returns>
        public Package Package
        {
            get { return this._package; }
        }

        /// <summary>
        /// CopyPartDeep reads this each time it creates a part, so changing it affects only parts
        /// created afterwards.
        /// </summary>
        public CompressionOption Compression
        {
            get { return this.compression; }
            set { this.compression = value; }
        }

        #region IDisposable Members
        /// <summary>
        /// Standard dispose pattern: disposes the package, then the memory stream, and suppresses
        /// the finalizer because nothing is left for it to do.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only managed objects are held, so the finalizer path, with disposing false, releases
        /// nothing; the package is disposed before the stream it writes into.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // get rid of managed resources
                    if (this._package != null)
                    {
                        ((IDisposable)this._package).Dispose();
                    }
                    if (this._memoryStream != null)
                    {
                        this._memoryStream.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                Log<PackageBuilder>.Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Releases unmanaged resources and performs other cleanup operations before the
        /// <see cref="PackageBuilder"/> is reclaimed by garbage collection.
        /// </summary>
        ~PackageBuilder()
        {
            // Runs only when Dispose was never called.
            this.Dispose(false);
        }

        #endregion
    }
}

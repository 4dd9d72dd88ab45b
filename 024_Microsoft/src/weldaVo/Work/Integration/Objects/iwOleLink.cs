namespace weldaVo.Work.Integration.Objects
{
    using Microsoft.Office.Interop.Word;
    using System;
    using weldaVo.Utilities;

    /// <summary>
    /// Encapsulates an Ole link of Word.
    /// </summary>
    public abstract class WWordOleLink
    {
        /// <summary>
        /// Gets the link id that Word uses to identify the link in a document.
        /// </summary>
        public string LinkId { get; private set; }

        /// <summary>
        /// Gets the source full name extracted from the LinkId.
        /// </summary>
        public string SourceFullName { get; private set; }

        /// <summary>
        /// Update the src path of an OLE link.
        /// </summary>
        /// <param name="oldLinkPath">The old link path</param>
        /// <param name="newLinkPath">The new link path</param>
        public abstract void Update(string oldLinkPath, string newLinkPath);

        /// <summary>
        /// Break link
        /// </summary>
        public abstract void Break();

        /// <summary>
        /// Releases the native object that is wrapped by the instance.
        /// </summary>
        public abstract void DisposeNativeObject();

        /// <summary>
        /// Selects the ole link which was underlined and updated. 
        /// </summary>
        public abstract void Select();

        /// <summary>
        /// Parses and copies LinkFormat.SourceFullName into this.SourceFullName. 
        /// </summary>
        /// <param name="lf">The LinkFormat</param>
        /// <param name="of">The OleFormat</param>
        protected void UpdateProperties(Microsoft.Office.Interop.Word.LinkFormat lf, Microsoft.Office.Interop.Word.OLEFormat of)
        {
            // An empty result covers both a null SourceFullName and a COM error swallowed by
            // TryGetSourceFullName, so either case ends in the throw below.
            string sourceFullName = TryGetSourceFullName(lf);

            // The factory's IsValid checks apply the same empty test before construction, so this
            // throw fires only when the link changes between the check and the read.
            if (String.IsNullOrEmpty(sourceFullName))
            {
                throw new ArgumentNullException("lf", "LinkFormat property SourceFullName is not accessible");
            }

            // An empty label is normal here because TryGetLabel swallows Word's exception for link
            // fields; LinkId then falls back to the bare source path.
            string objLabel = TryGetLabel(of);

            // The LinkId is the source path, optionally followed by "!" and the label. For
            // example, a source of C:\a.xlsx with a label of Sheet1 gives C:\a.xlsx!Sheet1.
            this.LinkId = String.IsNullOrEmpty(objLabel) ? sourceFullName : string.Concat(sourceFullName, "!", objLabel);
            //We "assume" the OLE link ends with .xls(x)/.xlsb/.csv/.ppt(x)/.vsd as stated in spec there is no need to verify.
            this.SourceFullName = FileUtil.JustFileOfLink(this.LinkId);

            // SourceFullName is derived from LinkId, not read directly, so it reflects the
            // label-qualified form that is parsed above.
            Log.Debug("link id: " + this.LinkId + ", source full name: " + this.SourceFullName, 0);
        }

        /// <summary>
        /// Gets the value of OLEFormat.Label. 
        /// Getting OLEFormat.Label of a link field in Word returns "OLE_LINKn" instead of the file path. This is a Word issue. Call this function to bypass the exception.
        /// </summary>
        /// <param name="of">The OLE format</param>
        /// <returns>The value of OLEFormat.Label or an empty string</returns>
        protected static string TryGetLabel(Microsoft.Office.Interop.Word.OLEFormat of)
        {
            // The result starts as empty so that a thrown getter returns an empty string. If the
            // getter itself returns null, that null is passed on.
            string label = string.Empty;
            try
            {
                // The null-conditional operator makes a null OLEFormat yield null rather than
                // throw.
                label = of?.Label;
            }
            catch
            {
                // do nothing about TWO-001's exception
            }

            return label;
        }

        /// <summary>
        /// Gets the value of LinkFormat.SourceFullName.
        /// Getting SourceFullName of a link field in Word returns "NULL" after breaking all links. This is a Word issue. Call this function to bypass the exception.
        /// </summary>
        /// <param name="lf">The OLE format</param>
        /// <returns>The value of LinkFormat.SourceFullName or an empty string</returns>
        protected static string TryGetSourceFullName(Microsoft.Office.Interop.Word.LinkFormat lf)
        {
            // The result starts as empty so that a thrown getter returns an empty string. A null
            // from the getter or a null lf passes null through, and callers test both with
            // IsNullOrEmpty.
            string sourceFullName = string.Empty;
            try
            {
                sourceFullName = lf?.SourceFullName;
            }
            catch
            {
                // do nothing about TWO-001's exception
            }

            return sourceFullName;
        }
    }

    /// <summary>
    /// Encapsulates a Shape Ole link of Word.
    /// </summary>
    public class WWordShapeOleLink : WWordOleLink
    {
        /// <summary>
        /// This holds the COM reference that DisposeNativeObject releases, so the wrapper must not
        /// be used after that call.
        /// </summary>
        private Microsoft.Office.Interop.Word.Shape Shape { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="WWordShapeOleLink"/> class.
        /// </summary>
        /// <param name="oShape">An instance of Shape</param>
        /// <exception cref="ArgumentNullException">The exception thrown when <paramref name="oShape"/> is <c>null</c></exception>
        public WWordShapeOleLink(Microsoft.Office.Interop.Word.Shape oShape)
        {
            if (oShape == null) throw new ArgumentNullException("oShape");
            this.Shape = oShape;
            // Properties are filled during construction, so a shape with no readable source throws
            // here, not later.
            this.UpdateProperties(this.Shape.LinkFormat, this.Shape.OLEFormat);
        }

        /// <summary>
        /// Check if Shape is linked Ole link. 
        /// </summary>
        /// <param name="oShape">An instance of Shape</param>
        /// <returns>Return true if it is Ole link</returns>
        public static bool IsValid(Microsoft.Office.Interop.Word.Shape oShape)
        {
            // The checks run left to right and short-circuit, so LinkFormat is only dereferenced
            // after the type test and the null test pass.
            return oShape.Type == Microsoft.Office.Core.MsoShapeType.msoLinkedOLEObject
                && oShape.LinkFormat != null && oShape.LinkFormat.Type == WdLinkType.wdLinkTypeOLE
                && !string.IsNullOrEmpty(WWordOleLink.TryGetSourceFullName(oShape.LinkFormat));
        }

        /// <summary>
        /// Update the src path of an OLE link. E.g. D:\2.docx!2.xlsx: D:\\1.docx!1.xlsx
        /// </summary>
        /// <param name="oldLinkPath">The old link path</param>
        /// <param name="newLinkPath">The new link path</param>
        public override void Update(string oldLinkPath, string newLinkPath)
        {
            Microsoft.Office.Interop.Word.LinkFormat lf = this.Shape.LinkFormat;
            // The match is case-insensitive because both strings are lower-cased. Only newLinkPath
            // keeps its casing, so the rest of the stored path becomes lower case.
            string newSourceFullName = lf.SourceFullName.ToLowerInvariant().Replace(oldLinkPath.ToLowerInvariant(), newLinkPath);
            Log.Debug("New LinkFormat source full name: " + newSourceFullName + ".", 0);
            // Assigning SourceFullName repoints the link in Word. If oldLinkPath is not found, the
            // same lower-cased path is written back.
            lf.SourceFullName = newSourceFullName; // LinkFormat.SourceFullName = <new target file with path>!Workbook.
            // LinkId and SourceFullName are read again from the updated link so they match the new
            // target.
            this.UpdateProperties(this.Shape.LinkFormat, this.Shape.OLEFormat);
        }

        /// <summary>
        /// Break link
        /// </summary>
        public override void Break()
        {
            this.Shape.LinkFormat.BreakLink();
        }

        /// <summary>
        /// Releases the native object that is wrapped by the instance.
        /// </summary>
        public override void DisposeNativeObject()
        {
            ComUtil.ComRelease(Shape);
        }

        /// <summary>
        /// Selects the ole link which was underlined and updated. 
        /// </summary>
        public override void Select()
        {
            this.Shape.Select(System.Type.Missing);
        }
    }

    /// <summary>
    /// Encapsulates an InlineShape Ole link of Word.
    /// </summary>
    public class WWordInlineShapeOleLink : WWordOleLink
    {
        private Microsoft.Office.Interop.Word.InlineShape InlineShape { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="WWordInlineShapeOleLink"/> class.
        /// </summary>
        /// <param name="oInlineShape">An instance of InlineShape</param>
        /// <exception cref="ArgumentNullException">The exception thrown when <paramref name="oInlineShape"/> is <c>null</c></exception>
        public WWordInlineShapeOleLink(Microsoft.Office.Interop.Word.InlineShape oInlineShape)
        {
            // Null is rejected before the first property access so the caller gets
            // ArgumentNullException rather than a NullReferenceException.
            if (oInlineShape == null) throw new ArgumentNullException("oInlineShape");
            this.InlineShape = oInlineShape;
            this.UpdateProperties(this.InlineShape.LinkFormat, this.InlineShape.OLEFormat);
        }

        /// <summary>
        /// Check if InlineShape is linked Ole link. 
        /// </summary>
        /// <param name="oInlineShape">An instance of InlineShape</param>
        /// <returns>Return true if it is Ole link</returns>
        public static bool IsValid(Microsoft.Office.Interop.Word.InlineShape oInlineShape)
        {
            // This mirrors the Shape check but uses the inline-shape type enum. LinkFormat is only
            // read after the type matches.
            return oInlineShape.Type == WdInlineShapeType.wdInlineShapeLinkedOLEObject
                && oInlineShape.LinkFormat != null && oInlineShape.LinkFormat.Type == WdLinkType.wdLinkTypeOLE
                && !string.IsNullOrEmpty(WWordOleLink.TryGetSourceFullName(oInlineShape.LinkFormat));
        }

        /// <summary>
        /// Update the src path of an OLE link. E.g. D:\2.docx!2.xlsx: D:\\1.docx!1.xlsx
        /// </summary>
        /// <param name="oldLinkPath">The old link path</param>
        /// <param name="newLinkPath">The new link path</param>
        public override void Update(string oldLinkPath, string newLinkPath) //D:\2.docx!2.xlsx:D:\\1.docx!1.xlsx
        {
            Microsoft.Office.Interop.Word.LinkFormat lf = this.InlineShape.LinkFormat;
            // Matching is case-insensitive, and everything except the inserted newLinkPath comes
            // out lower case.
            string newSourceFullName = lf.SourceFullName.ToLowerInvariant().Replace(oldLinkPath.ToLowerInvariant(), newLinkPath);
            Log.Debug("New LinkFormat source full name: " + newSourceFullName + ".", 0);
            lf.SourceFullName = newSourceFullName; // LinkFormat.SourceFullName = <new target file with path>!Workbook.
            // The derived properties are refreshed so that LinkId follows the new source.
            this.UpdateProperties(this.InlineShape.LinkFormat, this.InlineShape.OLEFormat);
        }

        /// <summary>
        /// Break link
        /// </summary>
        public override void Break()
        {
            //Some OleLinks don't have Shape.LinkFormat. Shape.Field.Unlink()
            if (this.InlineShape.Field != null)
            {
                // A field-backed inline shape is unlinked through its field, which turns the
                // result into static content.
                this.InlineShape.Field.Unlink();
            }
            else
            {
                // This is used only when there is no field.
                this.InlineShape.LinkFormat.BreakLink();
            }
        }

        /// <summary>
        /// Releases the native object that is wrapped by the instance.
        /// </summary>
        public override void DisposeNativeObject()
        {
            ComUtil.ComRelease(InlineShape);
        }

        /// <summary>
        /// Selects the OLE link which was underlined and updated. 
        /// </summary>
        public override void Select()
        {
            this.InlineShape.Select();
        }
    }

    /// <summary>
    /// Encapsulates a Field Ole link of Word.
    /// </summary>
    public class WWordFieldOleLink : WWordOleLink
    {
        private Microsoft.Office.Interop.Word.Field Field { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="WWordFieldOleLink"/> class.
        /// </summary>
        /// <param name="oField">An instance of Field</param>
        /// <exception cref="ArgumentNullException">The exception thrown when <paramref name="oField"/> is <c>null</c></exception>
        public WWordFieldOleLink(Microsoft.Office.Interop.Word.Field oField)
        {
            // The null check comes first because UpdateProperties would otherwise dereference a
            // null field.
            if (oField == null) throw new ArgumentNullException("oField");
            this.Field = oField;
            this.UpdateProperties(this.Field.LinkFormat, this.Field.OLEFormat);
        }

        /// <summary>
        /// Check if Field is linked Ole link. 
        /// </summary>
        /// <param name="oField">An instance of Field</param>
        /// <returns>Return true if it is Ole link</returns>
        public static bool IsValid(Microsoft.Office.Interop.Word.Field oField)
        {
            // Text and picture include fields are accepted as well as LINK fields, provided the
            // link type matches one of the three kinds and the source path can be read.
            return (   oField.Type == WdFieldType.wdFieldLink
                       || oField.Type == WdFieldType.wdFieldIncludeText
                       || oField.Type == WdFieldType.wdFieldIncludePicture
                   )
                   && oField.LinkFormat != null && (oField.LinkFormat.Type == WdLinkType.wdLinkTypeOLE
                                                    || oField.LinkFormat.Type == WdLinkType.wdLinkTypeText
                                                    || oField.LinkFormat.Type == WdLinkType.wdLinkTypePicture
                                                   )
                   && !string.IsNullOrEmpty(WWordOleLink.TryGetSourceFullName(oField.LinkFormat));
        }

        /// <summary>
        /// Update the src path of an OLE link. E.g. D:\2.docx!2.xlsx: D:\\1.docx!1.xlsx
        /// </summary>
        /// <param name="oldLinkPath">The old link path</param>
        /// <param name="newLinkPath">The new link path</param>
        public override void Update(string oldLinkPath, string newLinkPath) //D:\2.docx!2.xlsx:D:\\1.docx!1.xlsx
        {
            Microsoft.Office.Interop.Word.LinkFormat lf = this.Field.LinkFormat;
            // As with the shapes, the old path is matched ignoring case, and the rest of the path
            // is lower-cased.
            string newSourceFullName = lf.SourceFullName.ToLowerInvariant().Replace(oldLinkPath.ToLowerInvariant(), newLinkPath);
            Log.Debug("New LinkFormat source full name: " + newSourceFullName + ".", 0);
            lf.SourceFullName = newSourceFullName; // LinkFormat.SourceFullName = <new target file with path>!Workbook.
            this.UpdateProperties(this.Field.LinkFormat, this.Field.OLEFormat);
        }

        /// <summary>
        /// Break link
        /// </summary>
        public override void Break()
        {
            // Unlink replaces the field with its current result, so the link cannot be updated
            // afterwards.
            this.Field.Unlink();
        }

        /// <summary>
        /// Releases the native object that is wrapped by the instance.
        /// </summary>
        public override void DisposeNativeObject()
        {
            ComUtil.ComRelease(this.Field);
        }

        /// <summary>
        /// Selects the OLE link which was underlined and updated. 
        /// </summary>
        public override void Select()
        {
            this.Field.Select();
        }
    }

    /// <summary>
    /// Helper class for creating the instance of <see cref="WWordOleLink"/> or derived classes.
    /// </summary>
    public static class WWordOleLinkFactory
    {
        /// <summary>
        /// Create instance of <see cref="WWordOleLink"/> or derived class.
        /// </summary>
        /// <param name="oShape">Microsoft.Office.Interop.Word.Shape instance</param>
        /// <returns>Returns <c>null</c> if the <paramref name="oShape"/> doesn't reference a OLE  link</returns>
        public static WWordOleLink CreateInstance(Microsoft.Office.Interop.Word.Shape oShape)
        {
            // Null is returned for non-links so callers can filter while they enumerate a
            // document. A null oShape throws inside IsValid.
            if(!WWordShapeOleLink.IsValid(oShape))
            {
                return null;
            }

            return new WWordShapeOleLink(oShape);
        }

        /// <summary>
        /// Create instance of <see cref="WWordOleLink"/> or derived class.
        /// </summary>
        /// <param name="oInlineShape">Microsoft.Office.Interop.Word.InlineShape</param>
        /// <returns>Returns <c>null</c> if the <paramref name="oInlineShape"/> doesn't reference a OLE  link</returns>
        public static WWordOleLink CreateInstance(Microsoft.Office.Interop.Word.InlineShape oInlineShape)
        {
            // A null return means the inline shape is not a readable linked object.
            if(!WWordInlineShapeOleLink.IsValid(oInlineShape))
            {
                return null;
            }

            return new WWordInlineShapeOleLink(oInlineShape);
        }

        /// <summary>
        /// Create instance of <see cref="WWordOleLink"/> or derived class.
        /// </summary>
        /// <param name="oField">Microsoft.Office.Interop.Word.Field</param>
        /// <returns>Returns <c>null</c> if the <paramref name="oField"/> doesn't reference a OLE  link</returns>
        public static WWordOleLink CreateInstance(Microsoft.Office.Interop.Word.Field oField)
        {
            // A null return means the field is not a supported link or its source cannot be read.
            if(!WWordFieldOleLink.IsValid(oField))
            {
                return null;
            }

            return new WWordFieldOleLink(oField);
        }
    }
}

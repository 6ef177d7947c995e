/*
 * Holds one tag image together with its placement, page, id, status flags and optional NFC, LED
 * and button settings, writes it out as XML, and loads it from a database row. The picture lives
 * in two forms, kept in step by the Bitmap setter, RenderImage and UnloadImage: a decoded SKBitmap
 * guarded by _bitmapLock, and an encoded byte array. UnloadImage encodes the bitmap into
 * ImageArray if needed, then swaps in the shared UnloadedBitmap marker to free memory. RenderImage
 * decodes ImageArray back when the bitmap is null or that marker. Status is a flag set, and each
 * boolean property reads or toggles one bit without touching the others.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Serialization;

using SkiaSharp;
using System.Xml;
using System.Data;

namespace Mivanix.EslControl {
  [Serializable]
  public class EslImage {
    public int X { get; set; }
    public int Y { get; set; }
    public int Width { get; set; }
    public int Height { get; set; }
    /// <summary>
    /// Encoded image bytes, such as the PNG that UnloadImage writes or the Image column of a row;
    /// they are excluded from XML along with the other XmlIgnore members.
    /// </summary>
    [XmlIgnore]
    public byte[] ImageArray { get; set; } = null;
    public string File { get; set; } = null;
    [XmlIgnore]
    public EslImageFormat Format { get; set; } = EslImageFormat.MONO;
    [XmlIgnore]
    public bool Compact { get; set; } = false;

    public int Id { get; set; } = 0;    // Image ID
    public byte Page { get; set; } = 0;

    [XmlElement("Status")]
    public UpdateFlags Status { get; set; } = UpdateFlags.Idle;

    [XmlIgnore]
    public EslDisplayOptionType DisplayOptions { get; set; } = EslDisplayOptionType.UNKNOWN;
    [XmlElement("Nfc")]
    public EslNfcSettings NfcSettings { get; set; } = null;
    [XmlElement("Led")]
    public EslLedSettings LedSettings { get; set; } = null;
    [XmlElement("Button")]
    public EslButtonSettings ButtonSettings { get; set; } = null;

    private SKBitmap _Bitmap;
    /// <summary>
    /// True when either the encoded bytes or a real decoded bitmap exist, so an unloaded image
    /// still counts as long as ImageArray holds data.
    /// </summary>
    [XmlIgnore]
    public bool HasBitmap => (ImageArray != null && ImageArray.Length > 0) || !IsBitmapNullOrUnloaded;

    [XmlIgnore]
    private bool IsBitmapNullOrUnloaded
    {
        get
        {
            lock(_bitmapLock)
                return _Bitmap == null || _Bitmap == UnloadedBitmap;
        }
    }

    [XmlIgnore]
    public SKBitmap Bitmap {
      // Null and the UnloadedBitmap marker are returned as they are, so callers must compare
      // against UnloadedBitmap themselves before drawing.
      get {
        lock(_bitmapLock)
        {
            if (_Bitmap == null || _Bitmap == UnloadedBitmap)
                return _Bitmap;

            // Always return a copy so bitmap can be disposed by a later set call even if
            // there are pending variable accesses.
            // Every access will copy the bitmap to a new destination -> optimize
            // accesses by  locally storing the value in variable and access that variable.
            
            return _Bitmap.Copy();
        }
      }

      set
      {
        lock(_bitmapLock)
        {
            // The shared marker must never be disposed, because every unloaded image points at the
            // same instance.
            if (_Bitmap != UnloadedBitmap)
                _Bitmap?.Dispose();
            _Bitmap = value;

            // Clearing the bitmap also drops the encoded bytes, leaving the image with no picture
            // at all.
            if (value == null)
                ImageArray = null;
        }
      }
    }

    /// <summary>
    /// Status flags are merged in, not replaced. The bitmap goes through the setter as an
    /// independent copy, so each image owns its own bitmap.
    /// </summary>
    public void CopyImageInfoTo(ref EslImage newImage)
    {
        lock(_bitmapLock)
        {
            newImage.Status |= Status;
            newImage.Id = Id;
            // The bitmap is assigned before ImageArray because a null bitmap makes the setter
            // clear ImageArray, and the reverse order would wipe the cloned bytes. Any bitmap
            // newImage held before, unless it is the marker, is disposed by that setter.
            newImage.Bitmap = (_Bitmap == null || _Bitmap == UnloadedBitmap) ? _Bitmap : _Bitmap.Copy();
            newImage.ImageArray = ImageArray != null ? (byte[])ImageArray.Clone() : null;
        }
    }

    /// <summary>
    /// One 1x1 bitmap shared by all instances and used only as a marker for an image whose pixels
    /// live in ImageArray.
    /// </summary>
    public static SKBitmap UnloadedBitmap = new SKBitmap(1, 1, false);

    [XmlIgnore]
    public string MD5 { get; set; }
    [XmlIgnore]
    public bool IsPending {
      get {
        return (Status & UpdateFlags.Pending) != 0;
      }
      internal set {
        if (value)
          Status |= UpdateFlags.Pending;
        else
          Status &= ~UpdateFlags.Pending;
      }
    }
    [XmlIgnore]
    public bool IsQueued {
      get {
        return (Status & UpdateFlags.Queued) != 0;
      }
      internal set {
        if (value)
          Status |= UpdateFlags.Queued;
        else
          Status &= ~UpdateFlags.Queued;
      }
    }
    [XmlIgnore]
    public bool IsCompleted { get => (Status & UpdateFlags.Completed) != 0; }
    [XmlIgnore]
    public bool IsProcessing { get => (Status & UpdateFlags.Processing) != 0; }
    [XmlIgnore]
    public bool IsFailed { get => (Status & UpdateFlags.Failed) != 0; }
    [XmlIgnore]
    public bool IsError { get => (Status & UpdateFlags.Error) != 0; }
    [XmlIgnore]
    internal bool IsReleased {
      get {
        return (Status & UpdateFlags.Released) != 0;
      }
      set {
        if (value) 
          Status |= UpdateFlags.Released;
        else
          Status &= ~UpdateFlags.Released;
      }
    }
    /// <summary>
    /// Inverted flag: it is true while NoRefresh is clear, and setting it true clears that bit.
    /// </summary>
    [XmlIgnore]
    internal bool DoRefresh {
      get {
        return (Status & UpdateFlags.NoRefresh) == 0;
      }
      set {
        if (value) 
          Status &= ~UpdateFlags.NoRefresh;
        else
          Status |= UpdateFlags.NoRefresh;
      }
    }

    /// <summary>
    /// Copies placement, format and flags and deep-copies the settings, but leaves the bitmap,
    /// ImageArray, MD5 and File empty in the new image.
    /// </summary>
    public EslImage Clone() {

      EslImage ret = new EslImage() {
        Id = this.Id,
        Page = this.Page,
        Format = this.Format,
        Compact = this.Compact,
        DisplayOptions = this.DisplayOptions,
        LedSettings = this.LedSettings?.Clone(),
        NfcSettings = this.NfcSettings?.Clone(),
        ButtonSettings = this.ButtonSettings?.Clone(),
        Status = this.Status,
        X = this.X,
        Y = this.Y,
        Width = this.Width,
        Height = this.Height
      };
      return ret;
    }

    [XmlIgnore]
    public int NrOfImages = 1; // In case this is an AP4XL this might be multiple images displays by same tag

    /// <summary>
    /// Set by the unknown-node and unknown-attribute handlers; each call replaces the previous
    /// message.
    /// </summary>
    private volatile ArgumentException ParsingError = null;
    private XmlSerializer XmlEslSerializer = new XmlSerializer(typeof(EslImage));

    [NonSerialized]
    internal List<Cmd> ClearPacketList = new List<Cmd> ();
    internal Dictionary<ulong, Cmd> ImagePacketList;

    private readonly object _bitmapLock = new object();

    public EslImage() {
      XmlEslSerializer.UnknownNode += new XmlNodeEventHandler(OnEslImage_UnknownNode);
      XmlEslSerializer.UnknownAttribute += new XmlAttributeEventHandler(OnEslImage_UnknownAttribute);
    }

    /// <summary>
    /// Populate properties based on an IMAGE table row.
    /// </summary>
    /// <param name="row"></param>
    public EslImage(DataRow row) {
      if (row == null)
        throw new ArgumentNullException("row");

      // Missing values fall back to zero; PAGE_ID is cast to byte, so 300 would become 44.
      Page = row["PAGE_ID"] != DBNull.Value ? (byte)Convert.ToInt32(row["PAGE_ID"]) : (byte)0;
      Id = row["IMAGE_ID"] != DBNull.Value ? Convert.ToInt32(row["IMAGE_ID"]) : 0;

      Status = (UpdateFlags)(row["STATUS"] != DBNull.Value ? Convert.ToInt32(row["STATUS"]) : 0);
      MD5 = row["MD5"] != DBNull.Value ? (string)row["MD5"] : null;
      // Settings are parsed in the order NFC, LED, BUTTON; if one throws, those after it stay null
      // and only a log line records it.
      try {
        NfcSettings = EslNfcSettings.FromXml(row["NFC"].ToString());
        LedSettings = EslLedSettings.FromXml(row["LED"].ToString());
        ButtonSettings = EslButtonSettings.FromXml(row["BUTTON"].ToString());
      }
      catch (Exception ex) {
        EslNetworkController.LogException("Loading image from table: "+ex.Message);
      }
      try {
        // The raw bytes are kept without decoding; RenderImage turns them into a bitmap when
        // needed.
        if (row["Image"] != DBNull.Value) {
          ImageArray = (byte[])row["Image"];
        }
        else {
          Bitmap = null;
        }
      }
      catch (Exception ex) {
        EslNetworkController.LogException("Loading image from table: "+ex.Message);
        Bitmap = null;
      }

      XmlEslSerializer.UnknownNode += new XmlNodeEventHandler(OnEslImage_UnknownNode);
      XmlEslSerializer.UnknownAttribute += new XmlAttributeEventHandler(OnEslImage_UnknownAttribute);
    }

    /// <summary>
    /// Render the image from the image array contents if the bitmap is empty or unloaded.
    /// </summary>
    public void RenderImage()
    {
        // Decodes only when no real bitmap is loaded, so a loaded bitmap is never replaced;
        // decoding goes through a stream, SKData and SKCodec, all disposed afterwards.
        if (IsBitmapNullOrUnloaded && ImageArray != null)
        {
            using (var ms = new MemoryStream(ImageArray))
            {
                using (var sKData = SKData.Create(ms))
                {
                    using (var codec = SKCodec.Create(sKData))
                    {
                        Bitmap = SKBitmap.Decode(codec);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Ensure bitmap is backed by ImageArray and then unload bitmap if image is not converted to ESLPacket.
    /// ImageArray should be populated before this. Use RenderImage instead if the bitmap is invalid.
    /// </summary>
    public void UnloadImage()
    {
        if (!IsBitmapNullOrUnloaded)
        {
            // Existing bytes are kept as they are; only a bitmap without them is encoded, as PNG
            // at quality 100, and an empty result leaves ImageArray null.
            if (ImageArray == null)
            {
                using (var ms = new MemoryStream())
                {
                    Bitmap.Encode(ms, SKEncodedImageFormat.Png, 100);

                    var temp = ms.ToArray();
                    if (temp != null && temp.Length != 0)
                    {
                        ImageArray = temp;
                    }
                }
            }

            // Setting the marker disposes the decoded bitmap through the setter, freeing its
            // memory.
            Bitmap = UnloadedBitmap;
        }
    }

    public void SerializeToXML (string filename) {
      // StreamWriter overwrites an existing file, and the writer uses the platform line ending.
      TextWriter TextWriter = new StreamWriter(filename);
      TextWriter.NewLine = Environment.NewLine;

      XmlEslSerializer.Serialize (TextWriter, this);
      TextWriter.Close ();
    }

    public string SerializeToXML () {
      using (var sw = new StringWriter()) {
        XmlEslSerializer.Serialize(sw, this);
        return sw.ToString();
      }
    }

    /// <summary>
    /// Records the unknown element name and its line and position in ParsingError.
    /// </summary>
    protected void OnEslImage_UnknownNode (object sender, XmlNodeEventArgs e) {
      string message = "Unknown Node:" + " '" + e.Name + "' in XML document (" +
        e.LineNumber.ToString() + ", " + e.LinePosition.ToString() + ").";
      ParsingError = new ArgumentException(message);

      return;
    }

    protected void OnEslImage_UnknownAttribute (object sender, XmlAttributeEventArgs e) {
      XmlAttribute attr = e.Attr;
      string message = "Unknown Attribute " + attr.Name + "='" + attr.Value + "' in XML document (" +
        e.LineNumber.ToString() + ", " + e.LinePosition.ToString() + ").";

      ParsingError = new ArgumentException(message);

      return;
    }
  }
}

/*
 * Describes how a tag's LED should behave and converts that description to and from XML text.
 * Equals and GetHashCode compare all six settings by value. ToXML writes an empty string for an
 * LED that is off with color zero, and FromXml reads that back as null rather than as an OFF
 * instance.
 */
using System;
using System.Drawing;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Mivanix.EslControl;

namespace Mivanix.EslControl {
  [Serializable]
  [XmlRoot("Led")]
  public class EslLedSettings {
    public EslLedMode Mode { get; set; } 
    public ushort Period { get; set; } = 0;
    public byte DutyCycle { get; set; } = 50;
    public ushort FlashCount { get; set; } = 0;
    public EslLedColor Color { get; set; } 
    public byte Brightness { get; set; } = 255;

    private volatile ArgumentException ParsingError = null;
    private XmlSerializer XmlEslSerializer = new XmlSerializer(typeof(EslLedSettings));

    public EslLedSettings () {
      XmlEslSerializer.UnknownNode += new XmlNodeEventHandler(OnEslLedSettings_UnknownNode);
      XmlEslSerializer.UnknownAttribute += new XmlAttributeEventHandler(OnEslLedSettings_UnknownAttribute);
    }

    /// <summary>
    /// Copies every setting into a new instance; the constructor builds a fresh serializer for it
    /// rather than sharing this one.
    /// </summary>
    public EslLedSettings Clone () {
      return new EslLedSettings () {
        Mode = this.Mode,
        Color = this.Color,
        Period = this.Period,
        DutyCycle = this.DutyCycle,
        FlashCount = this.FlashCount,
        Brightness = this.Brightness
      };
    }

    // Overridden since Immutable types in Set
    public override bool Equals (object obj) {
      // The exact type check means an instance of a derived class never equals a base instance.
      if (obj == null || obj.GetType () != typeof (EslLedSettings))
        return false;
      else {
        EslLedSettings other = obj as EslLedSettings;
        return
          Mode == other.Mode &&
          Color == other.Color &&
          Period == other.Period &&
          DutyCycle == other.DutyCycle &&
          FlashCount == other.FlashCount &&
          Brightness == other.Brightness; 
      }
    }

    /// <summary>
    /// The properties are settable, so changing one after the object is placed in a hashed set or
    /// dictionary changes its hash, and the entry can no longer be found.
    /// </summary>
    public override int GetHashCode () {
      int hashcode = 17;
      hashcode = hashcode * 23 + Mode.GetHashCode ();
      hashcode = hashcode * 23 + Color.GetHashCode ();
      hashcode = hashcode * 23 + Period.GetHashCode ();
      hashcode = hashcode * 23 + DutyCycle.GetHashCode ();
      hashcode = hashcode * 23 + FlashCount.GetHashCode ();
      hashcode = hashcode * 23 + Brightness.GetHashCode ();

      return hashcode;
    }

    public string ToXML () {
      if (Color == 0 && Mode == EslLedMode.OFF)
        return "";
      else {
        using (var sw = new StringWriter()) {
          XmlEslSerializer.Serialize(sw, this);
          return sw.ToString();
        }
      }
    }

    public static EslLedSettings FromXml (string xml) {
      if(string.IsNullOrWhiteSpace(xml) )
        return null;
      else {
       
        using(StringReader reader = new StringReader(xml)) {
          // A fresh serializer is used, so this class's unknown-node handlers are not attached
          // here; malformed XML throws, which the EslImage row constructor catches and logs.
          XmlSerializer deserializer = new XmlSerializer(typeof(EslLedSettings));
          return (EslLedSettings)deserializer.Deserialize(reader);
        }
      }
    }

    /// <summary>
    /// Records the unknown element and its position in ParsingError, replacing any earlier message.
    /// </summary>
    protected void OnEslLedSettings_UnknownNode(object sender, XmlNodeEventArgs e) {
      string message = "Unknown Node:" + " '" + e.Name + "' in XML document (" +
      e.LineNumber.ToString() + ", " + e.LinePosition.ToString() + ").";
      ParsingError = new ArgumentException(message);

      return;
    }

    protected void OnEslLedSettings_UnknownAttribute (object sender,
    XmlAttributeEventArgs e) {
      XmlAttribute attr = e.Attr;
      string message = "Unknown Attribute " + attr.Name + "='" +
      attr.Value + "' in XML document (" +
      e.LineNumber.ToString() + ", " + e.LinePosition.ToString() + ").";

      ParsingError = new ArgumentException(message);

      return;
    }
  }
  
}

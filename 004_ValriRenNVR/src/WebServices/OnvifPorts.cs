/*
 * Describes four ONVIF SOAP ports as WCF service contracts, plus the XML types their messages
 * carry. Operations whose reply holds a single part bind their parameters and return value
 * straight to elements by name. Operations that send or receive arrays or empty bodies use
 * message-contract wrapper classes instead. Each wrapper fixes the outer element's name and port
 * namespace, and the data inside is mapped by the schema types, which all belong to the schema
 * namespace. The namespace constants below are shared by all three layers, so the Action headers,
 * wrappers and element names stay consistent.
 */
using System.ServiceModel;
using System.Xml;
using System.Xml.Serialization;

namespace WebServices
{
    /// <summary>
    /// The ONVIF SOAP ports the camera code calls (device, media, imaging and PTZ), with only the
    /// operations and schema members it uses. Every operation carries its own XmlSerializerFormat,
    /// so the replies are read with the XmlSerializer on .NET and on Mono alike.
    /// </summary>
    internal static class OnvifNamespace
    {
        /// <summary>
        /// Every schema type is bound to this namespace through XmlType. The port namespaces below
        /// hold only the operation and wrapper elements around that data.
        /// </summary>
        public const string Schema = "http://www.onvif.org/ver10/schema";
        /// <summary>
        /// Each Action header is this namespace followed by "/" and the operation name, so Device +
        /// "/GetCapabilities" gives the header for the GetCapabilities request.
        /// </summary>
        public const string Device = "http://www.onvif.org/ver10/device/wsdl";
        public const string Media = "http://www.onvif.org/ver10/media/wsdl";
        public const string Imaging = "http://www.onvif.org/ver20/imaging/wsdl";
        public const string PTZ = "http://www.onvif.org/ver20/ptz/wsdl";
    }

    #region ports
    [ServiceContract(Namespace = OnvifNamespace.Device)]
    public interface Device
    {
        /// <summary>
        /// ReplyAction "*" lets WCF accept the reply whatever its Action header says. The return
        /// value is read from the Manufacturer element and each out parameter from the element with
        /// its own name, so renaming a parameter changes the element that is read.
        /// </summary>
        [OperationContract(Action = OnvifNamespace.Device + "/GetDeviceInformation", ReplyAction = "*")]
        [XmlSerializerFormat]
        [return: MessageParameter(Name = "Manufacturer")]
        string GetDeviceInformation(out string Model, out string FirmwareVersion, out string SerialNumber, out string HardwareId);

        [OperationContract(Action = OnvifNamespace.Device + "/GetDiscoveryMode", ReplyAction = "*")]
        [XmlSerializerFormat]
        [return: MessageParameter(Name = "DiscoveryMode")]
        DiscoveryMode GetDiscoveryMode();

        /// <summary>
        /// The request and response are message contracts, so their bodies are exactly the wrapper
        /// classes' elements rather than elements built from parameter names.
        /// </summary>
        [OperationContract(Action = OnvifNamespace.Device + "/GetCapabilities", ReplyAction = "*")]
        [XmlSerializerFormat]
        GetCapabilitiesResponse GetCapabilities(GetCapabilitiesRequest request);

        /// <summary>
        /// The reply's SystemDateAndTime element is read into SystemDateTime, whose UTCDateTime
        /// field carries the clock as separate date and time parts.
        /// </summary>
        [OperationContract(Action = OnvifNamespace.Device + "/GetSystemDateAndTime", ReplyAction = "*")]
        [XmlSerializerFormat]
        [return: MessageParameter(Name = "SystemDateAndTime")]
        SystemDateTime GetSystemDateAndTime();
    }

    [ServiceContract(Namespace = OnvifNamespace.Media)]
    public interface Media
    {
        /// <summary>
        /// GetProfilesRequest has no members, so the request body is an empty GetProfiles element
        /// in the media namespace.
        /// </summary>
        [OperationContract(Action = OnvifNamespace.Media + "/GetProfiles", ReplyAction = "*")]
        [XmlSerializerFormat]
        GetProfilesResponse GetProfiles(GetProfilesRequest request);

        [OperationContract(Action = OnvifNamespace.Media + "/GetSnapshotUri", ReplyAction = "*")]
        [XmlSerializerFormat]
        [return: MessageParameter(Name = "MediaUri")]
        MediaUri GetSnapshotUri(string ProfileToken);

        /// <summary>
        /// The parameters are written as elements in the order declared: StreamSetup first, then
        /// ProfileToken.
        /// </summary>
        [OperationContract(Action = OnvifNamespace.Media + "/GetStreamUri", ReplyAction = "*")]
        [XmlSerializerFormat]
        [return: MessageParameter(Name = "MediaUri")]
        MediaUri GetStreamUri(StreamSetup StreamSetup, string ProfileToken);

        [OperationContract(Action = OnvifNamespace.Media + "/GetVideoEncoderConfigurationOptions", ReplyAction = "*")]
        [XmlSerializerFormat]
        [return: MessageParameter(Name = "Options")]
        VideoEncoderConfigurationOptions GetVideoEncoderConfigurationOptions(string ConfigurationToken, string ProfileToken);

        [OperationContract(Action = OnvifNamespace.Media + "/GetVideoEncoderConfigurations", ReplyAction = "*")]
        [XmlSerializerFormat]
        GetVideoEncoderConfigurationsResponse GetVideoEncoderConfigurations(GetVideoEncoderConfigurationsRequest request);

        /// <summary>
        /// The configuration is sent whole with ForcePersistence as its own element, and the
        /// operation returns nothing, so only a SOAP fault reports a failure.
        /// </summary>
        [OperationContract(Action = OnvifNamespace.Media + "/SetVideoEncoderConfiguration", ReplyAction = "*")]
        [XmlSerializerFormat]
        void SetVideoEncoderConfiguration(VideoEncoderConfiguration Configuration, bool ForcePersistence);

        /// <summary>
        /// The class names end in 1, but the wire names come from their WrapperName values,
        /// GetVideoSources and GetVideoSourcesResponse.
        /// </summary>
        [OperationContract(Action = OnvifNamespace.Media + "/GetVideoSources", ReplyAction = "*")]
        [XmlSerializerFormat]
        GetVideoSourcesResponse1 GetVideoSources(GetVideoSourcesRequest1 request);
    }

    [ServiceContract(Namespace = OnvifNamespace.Imaging)]
    public interface ImagingPort
    {
        [OperationContract(Action = OnvifNamespace.Imaging + "/GetImagingSettings", ReplyAction = "*")]
        [XmlSerializerFormat]
        [return: MessageParameter(Name = "ImagingSettings")]
        ImagingSettings20 GetImagingSettings(string VideoSourceToken);

        [OperationContract(Action = OnvifNamespace.Imaging + "/GetOptions", ReplyAction = "*")]
        [XmlSerializerFormat]
        [return: MessageParameter(Name = "ImagingOptions")]
        ImagingOptions20 GetOptions(string VideoSourceToken);

        /// <summary>
        /// Only the imaging settings whose Specified flags are set go into the request, so one
        /// value can be changed without sending the others.
        /// </summary>
        [OperationContract(Action = OnvifNamespace.Imaging + "/SetImagingSettings", ReplyAction = "*")]
        [XmlSerializerFormat]
        void SetImagingSettings(string VideoSourceToken, ImagingSettings20 ImagingSettings, bool ForcePersistence);
    }

    [ServiceContract(Namespace = OnvifNamespace.PTZ)]
    public interface PTZ
    {
        [OperationContract(Action = OnvifNamespace.PTZ + "/GetConfigurations", ReplyAction = "*")]
        [XmlSerializerFormat]
        GetConfigurationsResponse GetConfigurations(GetConfigurationsRequest request);

        [OperationContract(Action = OnvifNamespace.PTZ + "/GetConfigurationOptions", ReplyAction = "*")]
        [XmlSerializerFormat]
        [return: MessageParameter(Name = "PTZConfigurationOptions")]
        PTZConfigurationOptions GetConfigurationOptions(string ConfigurationToken);

        /// <summary>
        /// Timeout is a string sent as given. Velocity carries the pan/tilt and zoom speeds as
        /// vectors whose components are XML attributes.
        /// </summary>
        [OperationContract(Action = OnvifNamespace.PTZ + "/ContinuousMove", ReplyAction = "*")]
        [XmlSerializerFormat]
        void ContinuousMove(string ProfileToken, PTZSpeed Velocity, string Timeout);

        /// <summary>
        /// The two flags are sent as elements and choose whether pan/tilt movement, zoom movement
        /// or both are stopped.
        /// </summary>
        [OperationContract(Action = OnvifNamespace.PTZ + "/Stop", ReplyAction = "*")]
        [XmlSerializerFormat]
        void Stop(string ProfileToken, bool PanTilt, bool Zoom);

        [OperationContract(Action = OnvifNamespace.PTZ + "/GotoPreset", ReplyAction = "*")]
        [XmlSerializerFormat]
        void GotoPreset(string ProfileToken, string PresetToken, PTZSpeed Speed);

        /// <summary>
        /// The reply's PresetToken element becomes the return value.
        /// </summary>
        [OperationContract(Action = OnvifNamespace.PTZ + "/SetPreset", ReplyAction = "*")]
        [XmlSerializerFormat]
        [return: MessageParameter(Name = "PresetToken")]
        string SetPreset(string ProfileToken, string PresetName, string PresetToken);

        [OperationContract(Action = OnvifNamespace.PTZ + "/GetPresets", ReplyAction = "*")]
        [XmlSerializerFormat]
        GetPresetsResponse GetPresets(GetPresetsRequest request);

        [OperationContract(Action = OnvifNamespace.PTZ + "/RemovePreset", ReplyAction = "*")]
        [XmlSerializerFormat]
        void RemovePreset(string ProfileToken, string PresetToken);
    }
    #endregion

    #region wrapped messages
    /// <summary>
    /// IsWrapped puts the members inside a GetCapabilities element in the device namespace, which
    /// forms the whole request body.
    /// </summary>
    [MessageContract(WrapperName = "GetCapabilities", WrapperNamespace = OnvifNamespace.Device, IsWrapped = true)]
    public class GetCapabilitiesRequest
    {
        /// <summary>
        /// XmlElement writes the array as repeated Category elements directly inside the wrapper,
        /// with no enclosing array element. A null array sends no Category element at all.
        /// </summary>
        [MessageBodyMember(Namespace = OnvifNamespace.Device, Order = 0)]
        [XmlElement("Category")]
        public CapabilityCategory[] Category;

        /// <summary>
        /// Declaring the constructor that takes an array removes the implicit parameterless one, so
        /// it is written out here for code that creates the class without arguments.
        /// </summary>
        public GetCapabilitiesRequest()
        {
        }

        public GetCapabilitiesRequest(CapabilityCategory[] Category)
        {
            this.Category = Category;
        }
    }

    [MessageContract(WrapperName = "GetCapabilitiesResponse", WrapperNamespace = OnvifNamespace.Device, IsWrapped = true)]
    public class GetCapabilitiesResponse
    {
        /// <summary>
        /// The Capabilities element is in the device namespace, while the elements inside it belong
        /// to the schema namespace through the Capabilities type.
        /// </summary>
        [MessageBodyMember(Namespace = OnvifNamespace.Device, Order = 0)]
        public Capabilities Capabilities;
    }

    [MessageContract(WrapperName = "GetProfiles", WrapperNamespace = OnvifNamespace.Media, IsWrapped = true)]
    public class GetProfilesRequest
    {
    }

    [MessageContract(WrapperName = "GetProfilesResponse", WrapperNamespace = OnvifNamespace.Media, IsWrapped = true)]
    public class GetProfilesResponse
    {
        /// <summary>
        /// Each Profiles element in the reply becomes one array entry; a reply with none leaves the
        /// field null.
        /// </summary>
        [MessageBodyMember(Namespace = OnvifNamespace.Media, Order = 0)]
        [XmlElement("Profiles")]
        public Profile[] Profiles;
    }

    [MessageContract(WrapperName = "GetVideoEncoderConfigurations", WrapperNamespace = OnvifNamespace.Media, IsWrapped = true)]
    public class GetVideoEncoderConfigurationsRequest
    {
    }

    [MessageContract(WrapperName = "GetVideoEncoderConfigurationsResponse", WrapperNamespace = OnvifNamespace.Media, IsWrapped = true)]
    public class GetVideoEncoderConfigurationsResponse
    {
    }

    [MessageContract(WrapperName = "GetVideoSources", WrapperNamespace = OnvifNamespace.Media, IsWrapped = true)]
    public class GetVideoSourcesRequest1
    {
    }

    [MessageContract(WrapperName = "GetVideoSourcesResponse", WrapperNamespace = OnvifNamespace.Media, IsWrapped = true)]
    public class GetVideoSourcesResponse1
    {
        [MessageBodyMember(Namespace = OnvifNamespace.Media, Order = 0)]
        [XmlElement("VideoSources")]
        public VideoSource[] VideoSources;
    }

    [MessageContract(WrapperName = "GetConfigurations", WrapperNamespace = OnvifNamespace.PTZ, IsWrapped = true)]
    public class GetConfigurationsRequest
    {
    }

    [MessageContract(WrapperName = "GetConfigurationsResponse", WrapperNamespace = OnvifNamespace.PTZ, IsWrapped = true)]
    public class GetConfigurationsResponse
    {
        /// <summary>
        /// Repeated PTZConfiguration elements are gathered into this array in the order they
        /// arrive.
        /// </summary>
        [MessageBodyMember(Namespace = OnvifNamespace.PTZ, Order = 0)]
        [XmlElement("PTZConfiguration")]
        public PTZConfiguration[] PTZConfiguration;
    }

    [MessageContract(WrapperName = "GetPresets", WrapperNamespace = OnvifNamespace.PTZ, IsWrapped = true)]
    public class GetPresetsRequest
    {
        /// <summary>
        /// The profile whose presets are listed is sent as the single ProfileToken element in the
        /// PTZ namespace.
        /// </summary>
        [MessageBodyMember(Namespace = OnvifNamespace.PTZ, Order = 0)]
        public string ProfileToken;
    }

    [MessageContract(WrapperName = "GetPresetsResponse", WrapperNamespace = OnvifNamespace.PTZ, IsWrapped = true)]
    public class GetPresetsResponse
    {
        [MessageBodyMember(Namespace = OnvifNamespace.PTZ, Order = 0)]
        [XmlElement("Preset")]
        public PTZPreset[] Preset;
    }
    #endregion

    #region schema types
    /// <summary>
    /// Fields take their element names from the field names. An element the device leaves out keeps
    /// its field null, so callers reading Media or PTZ must allow for that.
    /// </summary>
    [XmlType(Namespace = OnvifNamespace.Schema)]
    public class Capabilities
    {
        public AnalyticsCapabilities Analytics;
        public DeviceCapabilities Device;
        public EventCapabilities Events;
        public ImagingCapabilities Imaging;
        public MediaCapabilities Media;
        public PTZCapabilities PTZ;
        public CapabilitiesExtension Extension;
    }

    /// <summary>
    /// Declared with no members so the element has a type to match; everything inside it is skipped
    /// by the serializer.
    /// </summary>
    [XmlType(Namespace = OnvifNamespace.Schema)]
    public class AnalyticsCapabilities
    {
    }

    [XmlType(Namespace = OnvifNamespace.Schema)]
    public class DeviceCapabilities
    {
    }

    [XmlType(Namespace = OnvifNamespace.Schema)]
    public class EventCapabilities
    {
    }

    [XmlType(Namespace = OnvifNamespace.Schema)]
    public class ImagingCapabilities
    {
    }

    [XmlType(Namespace = OnvifNamespace.Schema)]
    public class CapabilitiesExtension
    {
    }

    [XmlType(Namespace = OnvifNamespace.Schema)]
    public class MediaCapabilities
    {
        /// <summary>
        /// The address of the media service as the device reports it, kept as text.
        /// </summary>
        public string XAddr;
    }

    [XmlType(Namespace = OnvifNamespace.Schema)]
    public class PTZCapabilities
    {
        public string XAddr;
    }

    [XmlType(Namespace = OnvifNamespace.Schema)]
    public class SystemDateTime
    {
        public DateTime1 UTCDateTime;
    }

    /// <summary>
    /// The schema's DateTime. Named apart from System.DateTime, which the callers also import.
    /// </summary>
    [XmlType("DateTime", Namespace = OnvifNamespace.Schema)]
    public class DateTime1
    {
        /// <summary>
        /// Time and Date are separate elements; the full date and time come from combining their
        /// integer fields.
        /// </summary>
        public Time Time;
        public Date Date;
    }

    [XmlType(Namespace = OnvifNamespace.Schema)]
    public class Date
    {
        public int Year;
        public int Month;
        public int Day;
    }

    [XmlType(Namespace = OnvifNamespace.Schema)]
    public class Time
    {
        public int Hour;
        public int Minute;
        public int Second;
    }

    [XmlType(Namespace = OnvifNamespace.Schema)]
    public class Profile
    {
        public VideoEncoderConfiguration VideoEncoderConfiguration;
        public PTZConfiguration PTZConfiguration;

        /// <summary>
        /// Lower case so the field name matches the XML attribute name.
        /// </summary>
        [XmlAttribute]
        public string token;
    }

    /// <summary>
    /// Written back whole by SetVideoEncoderConfiguration, so it keeps every element of the schema
    /// in order; the parts nothing reads are carried through as they came.
    /// </summary>
    [XmlType(Namespace = OnvifNamespace.Schema)]
    public class VideoEncoderConfiguration
    {
        public string Name;
        public int UseCount;
        public VideoEncoding Encoding;
        public VideoResolution Resolution;
        public float Quality;
        public VideoRateControl RateControl;
        /// <summary>
        /// XmlAnyElement keeps the MPEG4 element as raw XML, so it is written back unchanged
        /// without mapping its contents. When it is null the element is left out.
        /// </summary>
        [XmlAnyElement("MPEG4", Namespace = OnvifNamespace.Schema)]
        public XmlElement MPEG4;
        [XmlAnyElement("H264", Namespace = OnvifNamespace.Schema)]
        public XmlElement H264;
        [XmlAnyElement("Multicast", Namespace = OnvifNamespace.Schema)]
        public XmlElement Multicast;
        /// <summary>
        /// Holds the duration exactly as the device wrote it and sends the same text back.
        /// </summary>
        public string SessionTimeout;

        [XmlAttribute]
        public string token;
    }

    [XmlType(Namespace = OnvifNamespace.Schema)]
    public class VideoResolution
    {
        public int Width;
        public int Height;
    }

    [XmlType(Namespace = OnvifNamespace.Schema)]
    public class VideoRateControl
    {
        /// <summary>
        /// Read and written as plain integers. Their units are whatever the device reports, since
        /// nothing here converts them.
        /// </summary>
        public int FrameRateLimit;
        public int EncodingInterval;
        public int BitrateLimit;
    }

    [XmlType(Namespace = OnvifNamespace.Schema)]
    public class PTZConfiguration
    {
        [XmlAttribute]
        public string token;
    }

    [XmlType(Namespace = OnvifNamespace.Schema)]
    public class PTZConfigurationOptions
    {
    }

    [XmlType(Namespace = OnvifNamespace.Schema)]
    public class VideoEncoderConfigurationOptions
    {
        public H264Options H264;
    }

    [XmlType(Namespace = OnvifNamespace.Schema)]
    public class H264Options
    {
        /// <summary>
        /// Each ResolutionsAvailable element becomes one array entry, giving the H264 resolutions
        /// the encoder accepts.
        /// </summary>
        [XmlElement("ResolutionsAvailable")]
        public VideoResolution[] ResolutionsAvailable;
        /// <summary>
        /// The lowest and highest frame rates the encoder accepts for H264, read into an IntRange.
        /// </summary>
        public IntRange FrameRateRange;
    }

    [XmlType(Namespace = OnvifNamespace.Schema)]
    public class IntRange
    {
        public int Min;
        public int Max;
    }

    [XmlType(Namespace = OnvifNamespace.Schema)]
    public class MediaUri
    {
        public string Uri;
    }

    [XmlType(Namespace = OnvifNamespace.Schema)]
    public class StreamSetup
    {
        public StreamType Stream;
        public Transport Transport;
    }

    [XmlType(Namespace = OnvifNamespace.Schema)]
    public class Transport
    {
        public TransportProtocol Protocol;
    }

    [XmlType(Namespace = OnvifNamespace.Schema)]
    public class VideoSource
    {
        [XmlAttribute]
        public string token;
    }

    /// <summary>
    /// Every element is optional: only those whose Specified flag is set are sent.
    /// </summary>
    [XmlType(Namespace = OnvifNamespace.Schema)]
    public class ImagingSettings20
    {
        /// <summary>
        /// The XmlSerializer treats a bool field named after another field plus "Specified" as that
        /// field's presence flag. Setting Brightness to 50 without setting BrightnessSpecified to
        /// true sends no Brightness element, and on read the flag is true only when the element was
        /// present.
        /// </summary>
        public float Brightness;
        /// <summary>
        /// XmlIgnore keeps the flag itself out of the XML, so it works only as a presence marker.
        /// </summary>
        [XmlIgnore]
        public bool BrightnessSpecified;
        public float ColorSaturation;
        [XmlIgnore]
        public bool ColorSaturationSpecified;
        public float Contrast;
        [XmlIgnore]
        public bool ContrastSpecified;
        public float Sharpness;
        [XmlIgnore]
        public bool SharpnessSpecified;
    }

    [XmlType(Namespace = OnvifNamespace.Schema)]
    public class ImagingOptions20
    {
        /// <summary>
        /// Each range is null when the device lists no range for that setting, so it can be checked
        /// before a value is sent.
        /// </summary>
        public FloatRange Brightness;
        public FloatRange ColorSaturation;
        public FloatRange Contrast;
        public FloatRange Sharpness;
    }

    [XmlType(Namespace = OnvifNamespace.Schema)]
    public class FloatRange
    {
        public float Min;
        public float Max;
    }

    [XmlType(Namespace = OnvifNamespace.Schema)]
    public class PTZSpeed
    {
        /// <summary>
        /// A null PanTilt or Zoom is left out of the request, so a speed can carry only one of the
        /// two movements.
        /// </summary>
        public Vector2D PanTilt;
        public Vector1D Zoom;
    }

    [XmlType(Namespace = OnvifNamespace.Schema)]
    public class Vector2D
    {
        /// <summary>
        /// The components are written as x and y attributes of the vector element, not as child
        /// elements.
        /// </summary>
        [XmlAttribute]
        public float x;
        [XmlAttribute]
        public float y;
    }

    [XmlType(Namespace = OnvifNamespace.Schema)]
    public class Vector1D
    {
        [XmlAttribute]
        public float x;
    }

    [XmlType(Namespace = OnvifNamespace.Schema)]
    public class PTZPreset
    {
        /// <summary>
        /// The preset's display name, read from its Name element; the token attribute below is what
        /// other PTZ operations take as PresetToken.
        /// </summary>
        public string Name;

        [XmlAttribute]
        public string token;
    }
    #endregion
}

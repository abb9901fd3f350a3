/*
 * Defines the data shapes and the interface for an analytics layer that talks to native code.
 * String fields are marked for marshaling as ANSI, null-terminated character pointers, so they are
 * copied into native memory when a struct crosses the interop boundary. Each nint field is a
 * pointer-sized slot, and in AnalyticsEvent and ConfigParams one is paired with an int length
 * field. The interface methods take managed AnalyticsProperty arrays together with an explicit
 * array length.
 */
using System.Runtime.InteropServices;

namespace Analytics;

public struct AnalyticsEvent
{
    [MarshalAs(UnmanagedType.LPStr)]
    public string eventName;
    public int type;
    public nint analyticsProperty;
    public int propertiesLength;
}

public enum AnalyticsEventType : int
{
    /// <summary>
    /// The explicit values 0 and 1 fix the integers this int-backed enum converts to and from.
    /// </summary>
    UsageAnalyticsAction = 0,
    UsageAnalyticsMetadata = 1,
}

public struct AnalyticsProperty
{
    [MarshalAs(UnmanagedType.LPStr)]
    public string propertyName;
    [MarshalAs(UnmanagedType.LPStr)]
    public string propertyValue;
}

public struct ConfigParams
{
    [MarshalAs(UnmanagedType.LPStr)]
    public string applicationID;
    [MarshalAs(UnmanagedType.LPStr)]
    public string platform;
    [MarshalAs(UnmanagedType.LPStr)]
    public string instanceID;
    [MarshalAs(UnmanagedType.LPStr)]
    public string secretKey;
    [MarshalAs(UnmanagedType.LPStr)]
    public string discoveryResponseFilePath;
    [MarshalAs(UnmanagedType.LPStr)]
    public string discoveryEndPoint;
    [MarshalAs(UnmanagedType.LPStr)]
    public string productName;
    [MarshalAs(UnmanagedType.LPStr)]
    public string clientVersion;
    [MarshalAs(UnmanagedType.LPStr)]
    public string url;
    public int platforms;
    [MarshalAs(UnmanagedType.LPStr)]
    public string logDumpLocation;
    public nint user_property;
    public int properties_length;
    public nint appConfigManager;
}

public interface ICtxAnalytics
{
    bool Init(string path);

    void SetProperty(AnalyticsProperty[] analyticsProp, int arrayLength);

    void SetCustomDimension(string CustomDimensionName, string CustomDimensionValue);

    int LogEvent(string category, string action, string label, int value);

    int LogEventSynchronous(string category, string action, string label, int value);

    /// <summary>
    /// arrayLength is passed separately from the array, so the caller must keep the two in
    /// agreement.
    /// </summary>
    int LogEventWithProperties(string category, string action, string label, int value, AnalyticsProperty[] propertyArray, int arrayLength, bool is_event_async);

    int LogEventWithPropertiesV2(string eventName, AnalyticsEventType eventType, AnalyticsProperty[] propertyArray, int arrayLength, bool is_event_async, int sampling_rate);
}

// Stand-in for the Yandex AppMetrica SDK's YandexAppMetricaUserProfileUpdate: one change to a user
// profile attribute (attribute, operation, optional key and values), as the SDK's profile classes
// that src carries build it. Nothing is sent anywhere.

public struct YandexAppMetricaUserProfileUpdate
{
    public string AttributeName { get; private set; }
    public string MethodName { get; private set; }
    public string Key { get; private set; }
    public object[] Values { get; private set; }

    public YandexAppMetricaUserProfileUpdate(string attributeName, string methodName, string key = null, params object[] values)
    {
        AttributeName = attributeName;
        MethodName = methodName;
        Key = key;
        Values = values ?? new object[0];
    }

    public override string ToString()
    {
        return AttributeName + "." + MethodName + (Key != null ? "[" + Key + "]" : "") + "(" + string.Join(", ", Values) + ")";
    }
}

/*
 * Base networking message. Its XmlInclude list lets XML serialization handle the listed subtypes
 * polymorphically. ToXML caches its first non-empty result, so field changes made after that call
 * do not show up in the returned XML.
 */
using System;
using System.Xml.Serialization;


[Serializable()]
[SerializeAll]
[XmlInclude(typeof(GameLobbyXML))]
[XmlInclude(typeof(UserSettings))]
[XmlInclude(typeof(GeneralNetworkingMessage))]
[XmlInclude(typeof(ChatMessages))]
[XmlInclude(typeof(ChatMessage))]
[XmlInclude(typeof(LobbyMessage))]
[XmlInclude(typeof(GameMessage))]
[XmlInclude(typeof(TyrantMessage))]
[XmlInclude(typeof(LobbyGamesContainer))]
[XmlInclude(typeof(GameTypePackage))]
public class TyrantMessage : TyrantSerializable
{
    public byte serverMessageCounter;
    public NetworkingConstants.NETWORK_FUNCTIONS networkingFunction;
    [NonSerialized]
    [XmlIgnore]
    [DoNotSerialize]
    string xml;

    public override string ToXML(){

        if(string.IsNullOrEmpty(xml)) {
            xml = base.ToXML();
        }
        return xml;
    }
}

/*
 * Shows up to six open multiplayer channels as thumbnail tiles and keeps them current. While
 * connected, Update asks the server for the channel list every 2.5 seconds. OnChannelList rebuilds
 * AllActiveChannels and drops tiles whose channel is gone. It then creates tiles for new channels,
 * sends one channel-data request per new tile, and lays all tiles out in a three-column grid.
 * OnChannelData later matches each reply to its tile by channel id and fills in the host label,
 * map name and a generated map thumbnail, so a tile appears before its details arrive.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using TNet;
using System.Net.Sockets;

public class ChannelList : MonoBehaviour
{
    /// <summary>
    /// One channel as read from a list response; the fields are filled in the same order their
    /// bytes are read in OnChannelList.
    /// </summary>
    private struct ChannelEntry
    {
        public bool closed;
        public int id;
        public int count;
        public int limit;
        public bool password;
        public bool persistent;
        public string level;
        public string name;
        public int version;
    }

    public GameObject  list_element;
    public UILabel     players_info;



    /// <summary>
    /// Channels from the latest list response that passed the filter; cleared and refilled on every
    /// response, then used both to prune and to fill m_elements.
    /// </summary>
    private System.Collections.Generic.List<ChannelEntry> AllActiveChannels = new System.Collections.Generic.List<ChannelEntry>();

    /// <summary>
    /// Tiles on screen, at most six, each tagged with its channel_id; OnChannelData and the lookup
    /// helpers search this list.
    /// </summary>
    private System.Collections.Generic.List<ChannelListElement> m_elements = new System.Collections.Generic.List<ChannelListElement>();

    void Start()
    {
        // Both handlers are registered once here, so replies reach this component only after Start
        // has run on a client that already exists.
        TNManager.client.packetHandlers[(byte)Packet.ResponseChannelList] = OnChannelList;
        TNManager.client.packetHandlers[(byte)Packet.ResponseChannelData] = OnChannelData;
    }

    /// <summary>
    /// Starting at 0 makes the first list request go out on the first connected frame; later ones
    /// follow every RefreshOffsetRate seconds.
    /// </summary>
    private float NextRefreshUpdate = 0.0f;
    private float RefreshOffsetRate = 2.5f;

    public GameObject list_container;

    void Update()
    {
        if (!TNManager.isConnected)
        {
            return;
        }

        if (Time.time > NextRefreshUpdate)
        {
            TNManager.client.BeginSend(Packet.RequestChannelList);
            TNManager.client.EndSend();
            NextRefreshUpdate = Time.time + RefreshOffsetRate;
        }
    }


    private void OnChannelList(Packet response, BinaryReader reader, IPEndPoint source)
    {

        AllActiveChannels.Clear();

        // Reply layout: channel count, total players, then one record per channel; every field
        // must be read in this exact order or the rest of the stream is misread.
        int count = reader.ReadInt32();
        int players = reader.ReadInt32();

        players_info.text = "v" + GameSetup.VERSION + "\n";
        players_info.text += (players == 1) ? ("One player online") : ("" + players + " players online");

        // One channel is left out of the war count: for example count 3 shows "2 multiplayer
        // wars", and count 1 adds no line at all.
        if (count > 1)
        {
            players_info.text += ((count - 1) == 1) ? ("\nOne multiplayer war") : ("\n" + (count - 1) + " multiplayer wars");
        }

        for (int i = 0; i < count; ++i)
        {
            ChannelEntry ce = new ChannelEntry();

            ce.closed = reader.ReadBoolean();
            ce.id = reader.ReadInt32();
            ce.count = reader.ReadUInt16();
            ce.limit = reader.ReadUInt16();
            ce.password = reader.ReadBoolean();
            ce.persistent = reader.ReadBoolean();
            ce.level = reader.ReadString();
            ce.version = reader.ReadInt32();

            // A channel is kept only if it is open, has a free slot (count below limit), and its
            // version is not newer than this client's VERSION_INT.
            if (!ce.closed && ce.count < ce.limit && ce.version <= GameSetup.VERSION_INT)
            {
                AllActiveChannels.Add(ce);
            }
        }

        // Tiles whose channel vanished are destroyed; i is stepped back after RemoveAt because the
        // next tile has shifted into index i.
        for (int i = 0; i < m_elements.Count;i++) 
        {
            if (!entryExists(m_elements[i].channel_id))
            {
                Destroy(m_elements[i].gameObject);
                m_elements.RemoveAt(i);
                i--;
            }
        }

        // Fills free slots up to six in list order, skipping channel id 0, channels that already
        // have a tile, and prefabs lacking a ChannelListElement.
        if (m_elements.Count < 6)
        {
            int channel_index = 0;

            while ( m_elements.Count < 6 && channel_index < AllActiveChannels.Count)
            {
                ChannelEntry ce = AllActiveChannels[channel_index];

                if (ce.id == 0)
                {
                    channel_index++;
                    continue;
                }

                if (elementExists(ce.id))
                {
                    channel_index++;
                    continue;
                }

                GameObject temp_elem = (GameObject)GameObject.Instantiate(list_element);

                ChannelListElement el = (ChannelListElement)temp_elem.GetComponent(typeof(ChannelListElement));

                if (el == null)
                {
                    channel_index++;
                    continue;
                }

                el.channel_id = ce.id;
                el.players_count = ce.count;

                m_elements.Add(el);

                // Each new tile asks for its channel's details right away; the answer arrives in
                // OnChannelData, which looks the tile up by this id.
                BinaryWriter writer = TNManager.client.BeginSend(TNet.Packet.RequestChannelData);
                writer.Write(el.channel_id);
                TNManager.client.EndSend();

                channel_index++;
            }
        }

        for (int i = 0; i < m_elements.Count; i++)
        {
            GameObject temp_elem = m_elements[i].gameObject;

            // Grid of three columns, 123 units apart, with rows 88 units apart going down; for
            // example tile 4 sits at (123, -88).
            int xcell = i % 3;
            int ycell = i / 3;

            temp_elem.transform.parent = list_container.transform;
            temp_elem.transform.localPosition = new Vector3(xcell * 123, -ycell * 88, 0);
            temp_elem.transform.localScale = new Vector3(1, 1, 1);
        }
    }

    void OnChannelData(Packet response, BinaryReader reader, IPEndPoint source)
    {
        // Reply layout is channel id, host string, map string; a reply for a tile that no longer
        // exists is ignored.
        int channel_id = reader.ReadInt32();

        ChannelListElement el = getElement(channel_id);

        if (el == null)
        {
            return;
        }

        string host = reader.ReadString();

        if (host == null)
        {
            return;
        }

        // players_count was stored when the tile was created, so the count shown is the one from
        // the list response, not from this reply.
        el.host.text = host + "\n" + el.players_count + " pl.";

        string map = reader.ReadString();

        if (map == null)
        {
            return;
        }

        MapData temp_map = new MapData();
        // Short map strings are numeric ids: the hundred-thousands part picks the generator, the
        // ten-thousands digit picks the size, and the last four digits seed the generator. For
        // example 113456 uses generate at 50x50 with seed 3456, and digit 3 means 60x60 with equal
        // set.
        if (map.Length < 10)
        {
            int map_id = System.Convert.ToInt32(map);

            int mx;
            int my;

            bool equal = false;

            switch ((map_id % 100000) / 10000) 
            {
                case 0: mx = 40; my = 40; break;
                case 1: mx = 50; my = 50; break;
                case 3: equal = true; mx = 60; my = 60; break;
                default: mx = 60; my = 60; break;
            }

            // Seeding just before generation makes the same id always yield the same map and
            // thumbnail.
            UnityEngine.Random.seed = (map_id % 100000) % 10000;

            temp_map.setMapData(((map_id / 100000) == 0) ? MapGenerator.generateOld(mx, my) : MapGenerator.generate(mx, my), equal);
            temp_map.initializeMapQuickly();
            el.thumbnail.mainTexture = temp_map.createThumbnail();

            el.map_name.text = MapControl.mapIDtoInfo(map_id);
        }
        else
        {
            // Longer strings are treated as a serialized custom map and go through MapControl's
            // deserializer instead.
            temp_map.setMapData(MapControl.instance.Deserialize(map), false);
            temp_map.initializeMapQuickly();

            el.thumbnail.mainTexture = temp_map.createThumbnail();
            el.map_name.text = "custom";
        }
    }

    bool entryExists(int channel_id)
    {
        for (int i = 0; i < AllActiveChannels.Count; i++)
        {
            if (AllActiveChannels[i].id == channel_id)
            {
                return true;
            }
        }

        return false;
    }

    bool elementExists(int channel_id)
    {
        for (int i = 0; i < m_elements.Count; i++)
        {
            if (m_elements[i].channel_id == channel_id)
            {
                return true;
            }
        }

        return false;
    }

    ChannelListElement getElement(int channel_id)
    {
        for (int i = 0; i < m_elements.Count; i++)
        {
            if (m_elements[i].channel_id == channel_id)
            {
                return m_elements[i];
            }
        }

        return null;
    }
}

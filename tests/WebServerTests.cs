/*
 * Starts the viewer with settings that point it at an MQTT broker on this machine, then checks
 * what three published messages do to the scene. Messages are sent by a separate short-lived
 * client, and the test keeps running engine frames until each message's effect shows up. The three
 * messages are checked in order: a typed value for an existing placement, an action that creates a
 * placement, and a data table keyed by object id. RequireBroker runs before any viewer starts, so
 * a missing broker fails fast. The finally block disconnects and resets the static UserInfo broker
 * fields so that later tests don't inherit them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Dranonor;
using LitJson;
using MQTTnet;
using MQTTnet.Protocol;
using QuameLor;
using UnityEngine;
using Xunit;

/// <summary>
/// The viewer's live data: with the broker enabled in its settings, the viewer subscribes to the
/// scene's topic on a broker on this machine (bash .ci/run starts one on BrokerPort).
/// </summary>
public class WebServerTests
{
    internal const string BrokerHost = "127.0.0.1";
    internal const int BrokerPort = 18830;
    const string SceneTopic = "mqtt-test-scene";

    [Fact]
    public void ViewerPutsBrokerDataIntoThePlacementsMonitorDataAndRunsActionCommands()
    {
        // Running this first means a missing broker gives one clear failure instead of a
        // five-second timeout for each message.
        RequireBroker();
        // The shipped settings file is loaded, and only the scene and broker fields are
        // overridden; per the class summary, sceneId is also the topic the viewer subscribes to.
        JsonData settings = JsonMapper.ToObject(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "settings.json")));
        settings["sceneId"] = SceneTopic;
        settings["mqEnable"] = true;
        settings["mqtt"] = BrokerHost;
        settings["mqPort"] = BrokerPort;
        try
        {
            Harness.Start("view", null, settings.ToJson());
            // box0 must already exist in the loaded scene, and the cast throws if it is not a
            // Placement.
            Placement box0 = (Placement)UserObjectManager.Instance.FindObject("box0");

            Publish(SceneTopic, "{\"type\":\"temp\",\"objectid\":\"box0\",\"data\":21.5}");
            // Publish returns once the broker has the message, but the placement only changes as
            // frames run, so the test polls frame by frame.
            Assert.True(RunFramesUntil(() => box0.GetOrCreateMonitorData().RealTimeData.ContainsKey("temp")),
                "the broker's message did not reach the placement's monitor data");
            // The value published as the number 21.5 is expected back as the string "21.5".
            Assert.Equal("21.5", box0.GetOrCreateMonitorData().RealTimeData["temp"]);

            // An action message carries a command object in data; this one asks for an object with
            // id box1, which the next check looks up.
            Publish(SceneTopic, "{\"type\":\"动作\",\"data\":{\"cmd\":\"CreatePlacement\",\"id\":\"box1\",\"uid\":\"box1\",\"bundleId\":\"P1\",\"pos\":[1,0,2]}}");
            Assert.True(RunFramesUntil(() => UserObjectManager.Instance.FindObject("box1") != null),
                "the broker's action message did not run its command");

            // A data table keeps a number beyond the int range, such as a millisecond timestamp.
            Publish(SceneTopic, "{\"box0\":{\"ts\":1700000000000}}");
            Assert.True(RunFramesUntil(() => box0.data != null), "the broker's data table did not reach the placement");
            var entry = box0.data.GetIterator();
            Assert.True(entry.MoveNext());
            // The value is expected as a double, which shows the number came through whole rather
            // than cut to the int range.
            Assert.Equal(1700000000000d, entry.Current.Value.ObjectValue);
        }
        finally
        {
            // WebServer.Instance may be null if Harness.Start threw before the viewer connected.
            if (WebServer.Instance != null) WebServer.Instance.Disconnect();
            // These statics were filled from the settings above; 1883 is the standard MQTT port.
            UserInfo.mqEnable = false;
            UserInfo.mqtt = string.Empty;
            UserInfo.mqPort = 1883;
        }
    }

    internal static void RequireBroker()
    {
        using (TcpClient probe = new TcpClient())
        {
            bool listening;
            try
            {
                // Wait returns false if two seconds pass without a connection, and a refused
                // connection surfaces as an AggregateException.
                listening = probe.ConnectAsync(BrokerHost, BrokerPort).Wait(TimeSpan.FromSeconds(2));
            }
            catch (AggregateException)
            {
                listening = false;
            }
            Assert.True(listening, "no MQTT broker listens on " + BrokerHost + ":" + BrokerPort
                + "; bash .ci/run installs and starts mosquitto there");
        }
    }

    internal static void Publish(string topic, string payload)
    {
        // Each message gets a fresh client with a fixed id, and one five-second token bounds
        // connect, publish and disconnect together.
        using (IMqttClient client = new MqttClientFactory().CreateMqttClient())
        using (CancellationTokenSource cts = new CancellationTokenSource(TimeSpan.FromSeconds(5)))
        {
            MqttClientOptions options = new MqttClientOptionsBuilder()
                .WithTcpServer(BrokerHost, BrokerPort)
                .WithClientId("mqtt-test-publisher")
                .WithTimeout(TimeSpan.FromSeconds(5))
                .Build();
            client.ConnectAsync(options, cts.Token).GetAwaiter().GetResult();
            MqttApplicationMessage message = new MqttApplicationMessageBuilder()
                .WithTopic(topic)
                .WithPayload(payload)
                .WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtLeastOnce)
                .Build();
            // At QoS 1 this completes only after the broker acknowledges the message.
            client.PublishAsync(message, cts.Token).GetAwaiter().GetResult();
            client.DisconnectAsync(new MqttClientDisconnectOptions(), cts.Token).GetAwaiter().GetResult();
        }
    }

    /// <summary>Runs frames until the condition holds, for at most five seconds.</summary>
    internal static bool RunFramesUntil(Func<bool> condition)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (!condition())
        {
            // The condition is checked before each frame, so one that already holds returns true
            // without running any frame.
            if (clock.Elapsed > TimeSpan.FromSeconds(5)) return false;
            EngineLoop.RunFrame();
            Thread.Sleep(1);
        }
        return true;
    }
}

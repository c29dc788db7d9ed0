// Stands in for the room service's room page: it shows the room's record and speaks the window's
// WebView2 messages. On chatData it offers a Download that posts startDownloading and then
// chatDownload with an ExportedChatDataResult made from that record. A guest's page reads the room
// now and then, and once the room is gone posts closeChatroom and offers the same Download from
// the last record it read.
namespace RoomService
{
    internal static class RoomPage
    {
        /// <summary>
        /// RoomServer puts {guest, record} in place of the marker.
        /// </summary>
        public const string Html = """
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>Room</title></head>
<body>
<pre id="record"></pre>
<button id="download" hidden>Download</button>
<script>
const room = /*ROOM*/null;
let record = room.record;
const post = (type, data) => window.chrome.webview.postMessage({ type: type, data: data });
const show = r => document.getElementById("record").textContent = JSON.stringify(r, null, 2);

function offerDownload(r) {
    const button = document.getElementById("download");
    button.hidden = false;
    button.onclick = () => {
        post("startDownloading");
        post("chatDownload", JSON.stringify({
            summary_rel: "Room " + r.id + "\nHost: " + r.hostDisplayName + " (" + r.hostLanguage + ")\nLanguages: "
                + (r.supportedLanguages || []).join(", ") + "\nUser limit: " + r.userLimit + "\n",
            checklist_rel: "",
            chatHistory_rel: r.createdAt + " room created\n" + (r.deletedAt ? r.deletedAt + " room deleted\n" : ""),
            lang_id: r.hostLanguage
        }));
    };
}

window.chrome.webview.addEventListener("message", e => {
    const message = JSON.parse(e.data);
    if (message.type === "chatData") {
        show(message.data);
        offerDownload(message.data);
    }
});

show(record);
if (room.guest) {
    const timer = setInterval(async () => {
        const response = await fetch("/voice-writer/api/tchat/" + record.id);
        if (response.status !== 404) {
            record = (await response.json()).data;
            show(record);
            return;
        }
        clearInterval(timer);
        post("closeChatroom");
        offerDownload(record);
    }, 3000);
}
</script>
</body>
</html>
""";
    }
}

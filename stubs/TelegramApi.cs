/*
 * Stand-in for the Telegram Bot API: /bot{token}/sendMessage keeps each message for its chat and
 * answers it as the Bot API does.
 */
using System.Collections.Specialized;

sealed class TelegramApi
{
    readonly Dictionary<string, List<string>> chats = new();

    public (int Status, object Body) Answer(string path, NameValueCollection query)
    {
        string? chat = query["chat_id"], text = query["text"];
        // Any bot token in the path is accepted, whereas the Bot API answers an unknown token with
        // 401 Unauthorized.
        if (!path.EndsWith("/sendMessage") || string.IsNullOrEmpty(chat) || string.IsNullOrEmpty(text))
        {
            Console.WriteLine($"Telegram Bot API: refused {path}");
            return (400, new { ok = false, error_code = 400, description = "Bad Request: chat_id and text are required" });
        }
        int messageId;
        lock (chats)
        {
            if (!chats.TryGetValue(chat, out var messages)) chats[chat] = messages = new();
            messages.Add(text);
            messageId = messages.Count;
        }
        Console.WriteLine($"Telegram Bot API: sendMessage to chat {chat}: {text}");
        return (200, new { ok = true, result = new { message_id = messageId, chat = new { id = chat }, date = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), text } });
    }
}

using System.Collections.Generic;
using System;
using UnityEngine;

/// <summary>
/// The helper class to parse the url scheme message from web view page and handle it in Unity.
/// 
/// For more information about how to use UniWebView message scheme, 
/// please view the official document for UniWebView and read the section for "Interact With Web Page - Communication from Web Page to Unity".
/// </summary>
public struct UniWebViewMessage {
    /// <summary>
    /// The raw url string.
    /// </summary>
    public string rawMessage { get; private set; }

    /// <summary>
    /// The url scheme.
    /// </summary>
    public string scheme { get; private set; }

    /// <summary>
    /// The path part of message.
    /// </summary>
    public string path { get; private set; }

    /// <summary>
    /// The arguments contained in the message.
    /// </summary>
    public Dictionary<string, string> args { get; private set; }


	/// <summary>
	/// Initializes a new instance of the <see cref="UniWebViewMessage"/> struct. 
	/// The initialization will normally be done by UniWebView internally, so you may not use this constructor directly.
	/// </summary>
	/// <param name="rawMessage">The raw message to be parsed as a UniWebViewMessage.</param>
    public UniWebViewMessage(string rawMessage) : this() {
		this.rawMessage = rawMessage;
        var urlStrings = rawMessage.Split(new string[] {"://"}, StringSplitOptions.None);
        if (urlStrings.Length >= 2) {
            scheme = urlStrings[0];
            string urlString = string.Empty;
            for (int i = 1; i < urlStrings.Length; i++) {
                // A nested address keeps its "://".
                urlString += (i > 1 ? "://" : string.Empty) + urlStrings[i];
            }
            
            // Now the left is the path and args part.
            var pathAndArguments = urlString.Split('?');
            
            // No magic, so we just ensure there is no tail "/" for the path.
            path = pathAndArguments[0].TrimEnd('/');
            
            // Init the args dictionary.
            args = new Dictionary<string, string>();
            
            // Pairs without "=" are skipped. A repeated key keeps its last value. Only the text
            // between the first and second "=" is kept, so "k=a=b" gives "a".
            if (pathAndArguments.Length > 1) {
                // We have some arguments. Dissect it and unescape it.
                var pairs = pathAndArguments[1].Split('&');
                foreach (var pair in pairs) {
                    var temp = pair.Split('=');
                    if (temp.Length > 1) {
                        args[temp[0]] = WWW.UnEscapeURL(temp[1]);
                    }
                }
            }
        } else {
            // On failure scheme, path and args stay null, so callers must check before use.
            Debug.LogError("Bad url scheme. Can not be parsed to UniWebViewMessage: " + rawMessage);
        }
    }
}

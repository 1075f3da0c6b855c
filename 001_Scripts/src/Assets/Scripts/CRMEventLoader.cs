using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace crm {
    // Loads and posts for SGNCRMManager through WWW on the web player, where its .net requests can't run.
    public class CRMEventLoader : MonoBehaviour {
        public string Text { get; private set; }

        public event EventHandler OnLoaded { add { onLoadedDelegate += value; } remove { onLoadedDelegate -= value; } }
        public event EventHandler OnFailed { add { onFailedDelegate += value; } remove { onFailedDelegate -= value; } }
        private EventHandler onLoadedDelegate;
        private EventHandler onFailedDelegate;

        public void fetch(string url, int timeout) {
            InvokeRepeating("fetchTimeout", timeout, 1F);
            StartCoroutine("load", url);
        }

        public void post(string url, IDictionary<string, string> fields) {
            WWWForm form = new WWWForm();
            foreach (KeyValuePair<string, string> field in fields) {
                form.AddField(field.Key, field.Value);
            }
            new WWW(url, form);
        }

        private IEnumerator load(string url) {
            WWW www = new WWW(url);
            yield return www;
            CancelInvoke("fetchTimeout");
            if (www.error != null) {
                onFailedDelegate(this, new EventArgs());
            } else {
                Text = www.text;
                onLoadedDelegate(this, new EventArgs());
            }
        }

        private void fetchTimeout() {
            CancelInvoke("fetchTimeout");
            StopCoroutine("load");
            onFailedDelegate(this, new EventArgs());
        }
    }
}

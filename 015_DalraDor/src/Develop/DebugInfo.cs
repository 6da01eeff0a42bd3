/*
 * Collects per-scene debug text for the developer tools and forwards scene selection and step
 * events to the owning DevelopManager through Publish. SetScriptScene resets the message list and
 * swaps in the current ScriptTask, so messages added afterwards belong to that scene. GetDebugText
 * and GetCurrentSceneText read that state back.
 */
using System;
using System.Text;
using System.Collections.Generic;
using DalraDor.Script;

namespace DalraDor.Develop
{
    public class DebugInfo
    {
        public DebugInfo(DevelopManager manager)
        {
            this.manager = manager;
        }

        public string GetDebugText()
        {
            var sb = new StringBuilder();
            // With no scene set the result is empty; otherwise the scene name comes first with a
            // leading #, such as #opening, followed by one line per message in insertion order.
            if (!String.IsNullOrEmpty(ScriptSceneName))
            {
                sb.AppendLine("#" + ScriptSceneName);
                foreach (var text in MessageTexts) sb.AppendLine(text);
            }
            return sb.ToString();
        }

        public void SetScriptScene(string sceneName, ScriptTask task = null)
        {
            ScriptSceneName = sceneName;
            DalraDor.Log("DebugInfo Scene : " + sceneName);
            ClearMessageText();
            currentScriptTask = task;
            // Published after the state change, so a listener that reads this object back sees the
            // new scene and an empty message list.
            manager.Publish("DeveloperTool", "Scene", "Select", sceneName);
        }

        public void SetScriptStep(string labelName)
        {
            manager.Publish("DeveloperTool", "Scene", "Step", labelName);
        }

        public void ClearMessageText()
        {
            MessageTexts.Clear();
        }

        public void AddMessageText(string text)
        {
            MessageTexts.Add(text);
        }

        public void AddMessageText(string[] texts)
        {
            foreach (var text in texts) MessageTexts.Add(text);
        }

        public byte[] GetCurrentSceneText()
        {
            // Null when no task came with the scene; otherwise the task's label blocks as saved
            // bytes.
            return currentScriptTask == null ? null : currentScriptTask.LabelBlocks.Save();
        }

        private DevelopManager manager;
        private string ScriptSceneName;
        private Script.ScriptTask currentScriptTask;
        private List<string> MessageTexts = new List<string>();
    }
}

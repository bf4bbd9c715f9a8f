namespace SympholightCore.Http.WebUi.Templates
{
    /// <summary>
    /// Page of the show's sequences: polls their state from sequences.json and posts the control
    /// commands to control/{sequence id}/{command}[/{argument}].
    /// </summary>
    internal sealed class OutputModuleTemplate : WebUiTemplateBase
    {
        public override string TransformText()
        {
            BeginTab("Project Output");
            Write("<table id=\"sequences\"><tr><th>Sequence</th><th>State</th><th>Cue</th><th>Time</th><th>Control</th></tr></table>\r\n");
            Write("<script>\r\n");
            Write("function send(id, cmd) { fetch('/webui/output/control/' + id + '/' + cmd, { method: 'POST' }); }\r\n");
            Write("function esc(t) { var d = document.createElement('div'); d.textContent = t; return d.innerHTML; }\r\n");
            Write("function update() {\r\n");
            Write("  fetch('/webui/output/sequences.json?t=' + Date.now()).then(function (r) { return r.json(); }).then(function (s) {\r\n");
            Write("    var rows = '<tr><th>Sequence</th><th>State</th><th>Cue</th><th>Time</th><th>Control</th></tr>';\r\n");
            Write("    s.sequences.forEach(function (q) {\r\n");
            Write("      rows += '<tr><td>' + esc(q.name) + '</td><td>' + esc(q.state) + '</td><td>' + esc(q.cue) + '</td><td>' + esc(q.time) + '</td><td>' +\r\n");
            Write("        ['play', 'pause', 'stop', 'previousCue', 'nextCue'].map(function (c) { return '<button onclick=\"send(\\'' + q.id + '\\', \\'' + c + '\\')\">' + c + '</button>'; }).join(' ') + '</td></tr>';\r\n");
            Write("    });\r\n");
            Write("    document.getElementById('sequences').innerHTML = rows;\r\n");
            Write("  });\r\n");
            Write("}\r\n");
            Write("update(); setInterval(update, 1000);\r\n");
            Write("</script>\r\n");
            EndTab();
            return GenerationEnvironment.ToString();
        }
    }
}

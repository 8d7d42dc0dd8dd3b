// The script that every page loads (/res/js/ralsario.js, part RalsaRio.Res). The pages run in the
// WebBrowser control, so it stays plain ES5.

// Posts data as the "json" that the action reads (other parameters go in the url's query string) and
// answers the parsed reply: the text itself where it is not JSON, null where it is empty.
function post(url, data) {
    return request(url, data == null ? "" : "json=" + encodeURIComponent(typeof data == "string" ? data : JSON.stringify(data)));
}

// Posts data's fields each under its own name, for the actions that read them so, and answers as post does.
function postFields(url, data) {
    var body = [];
    for (var key in data) body.push(encodeURIComponent(key) + "=" + encodeURIComponent(data[key]));
    return request(url, body.join("&"));
}

function request(url, body) {
    var xhr = new XMLHttpRequest();
    xhr.open("POST", url, false);
    xhr.setRequestHeader("Content-Type", "application/x-www-form-urlencoded");
    xhr.send(body);
    if (!xhr.responseText) return null;
    try {
        return JSON.parse(xhr.responseText);
    } catch (e) {
        return xhr.responseText;
    }
}

// Shows the reply's msg (an object's values one a line) in the page's #msg, made at the page's end where
// the page has none.
function showMsg(reply) {
    var box = document.getElementById("msg"), msg = reply && typeof reply == "object" ? reply.msg : reply, text = [];
    if (!box) {
        box = document.createElement("p");
        box.id = "msg";
        document.body.appendChild(box);
    }
    if (msg && typeof msg == "object") {
        for (var key in msg) text.push(esc(msg[key]));
    } else {
        text.push(esc(msg == null ? "" : msg));
    }
    box.innerHTML = text.join("<br />");
}

// Calls an action, shows its reply's msg, or, with go, opens the page that a successful reply (code 1)
// names; answers false, so that a link or form that calls it goes nowhere itself.
function act(url, data, go) {
    var reply = post(url, data);
    if (go && reply && reply.code == 1) {
        location.href = reply.msg;
    } else {
        showMsg(reply);
    }
    return false;
}

// Posts the form's fields as the "json" that the action reads, as act does.
function send(form, url, go) {
    return act(url, fields(form), go);
}

// The form's named fields: a checkbox its value or "0", a radio button only where checked.
function fields(form) {
    var data = {};
    for (var i = 0; i < form.elements.length; i++) {
        var e = form.elements[i];
        if (e.name && (e.type != "radio" || e.checked)) {
            data[e.name] = e.type == "checkbox" ? (e.checked ? e.value : "0") : e.value;
        }
    }
    return data;
}

// Calls the data action url with data and lists the items of its reply (the list itself, or its "query" or
// "msg" list) in the element id. link(item) answers the item's [href, text] or its own HTML. Answers the reply.
function list(id, url, data, link) {
    var reply = post(url, data), items = reply, html = [];
    if (items && !(items instanceof Array)) items = items.query || items.msg;
    for (var i = 0; items instanceof Array && i < items.length; i++) {
        var a = link(items[i]);
        html.push("<li>" + (a instanceof Array ? '<a href="' + esc(a[0]) + '">' + esc(a[1]) + "</a>" : a) + "</li>");
    }
    document.getElementById(id).innerHTML = html.length ? html.join("") : "<li>暂无</li>";
    return reply;
}

// The parameter name of the page's own URL, decoded ("" where it is missing).
function param(name) {
    var m = new RegExp("[?&]" + name + "=([^&#]*)", "i").exec(location.search);
    return m ? decodeURIComponent(m[1].replace(/\+/g, " ")) : "";
}

// The text as HTML.
function esc(text) {
    return String(text).replace(/&/g, "&amp;").replace(/</g, "&lt;").replace(/>/g, "&gt;").replace(/"/g, "&quot;");
}

// Calls fn every ms milliseconds (1000 where not given) until it answers true.
function poll(fn, ms) {
    var timer = setInterval(function () {
        if (fn()) clearInterval(timer);
    }, ms || 1000);
}

// Files the page (its path and query) under the user's bookmarks (018 /common/AddBookmark) with the item's
// title and the type of its part (the ctype its favourites use: case 1, exchange 2, material 3, pattern 4,
// share 7 …).
function bookmark(title, type) {
    var reply = post("/common/AddBookmark", { title: title, type: type, url: location.pathname + location.search });
    showMsg(reply && reply.code == 0 ? "请先登录" : reply);
    return false;
}

// The functions below are those the Shell (016) calls on the page in its tab.
var tabInfo = null;

// Draws the tab bar (the Shell clips its own tab headers) from GetTabPageInfo's
// {"query":[{caption, selected, index, fix}]}: each tab switches to itself; the selected one, but the
// home tab, can be locked or unlocked and closed.
function mainendtab(info) {
    var bar = document.getElementById("tabbar"), html = [];
    tabInfo = typeof info == "string" ? JSON.parse(info) : info;
    if (!bar) {
        bar = document.createElement("p");
        bar.id = "tabbar";
        document.body.insertBefore(bar, document.body.firstChild);
    }
    for (var i = 0; i < tabInfo.query.length; i++) {
        var tab = tabInfo.query[i], a = '<a href="ralsario://changetab/' + tab.index + '">' + esc(tab.caption || "…") + "</a>";
        if (tab.selected == 1) {
            a = "<b>" + a + "</b>";
            if (tab.index > 0) {
                a += ' <a href="ralsario://fixcurrtab/' + (tab.fix == 1 ? 0 : 1) + '">' + (tab.fix == 1 ? "解锁" : "锁定") + '</a> <a href="ralsario://closetab">关闭</a>';
            }
        }
        html.push(a);
    }
    bar.innerHTML = html.join(" | ");
}

// The Shell's answer to fixcurrtab: 1 done, so the selected tab's lock flips; 0 refused.
function fnfixedtab(state) {
    if (state != 1) {
        showMsg("最多只能锁定两个标签页");
        return;
    }
    for (var i = 0; tabInfo && i < tabInfo.query.length; i++) {
        if (tabInfo.query[i].selected == 1) tabInfo.query[i].fix = tabInfo.query[i].fix == 1 ? 0 : 1;
    }
    if (tabInfo) mainendtab(tabInfo);
}

// The Shell's 登录 link and menu run goLogin.init(done) in the main tab: it opens the log-in page, which
// goes on to the account's page when the log-in succeeds.
var goLogin = {
    init: function (done) {
        location.href = "/user/login";
    }
};

// Flow page script: the utility status summary of the masters (Summary.ascx) and the detail timers (Details.ascx).
var GalbeVik = GalbeVik || {};

GalbeVik.UtilityStatus = (function () {
    var goodId, errorId, rate, baseUrl, timer;
    function refresh() {
        var x = new XMLHttpRequest();
        x.open("POST", baseUrl + "/WebService/UtilityStatusSummaryService.svc/GetSummary");
        x.setRequestHeader("Content-Type", "application/json; charset=utf-8");
        x.onload = function () {
            if (x.status !== 200) return;
            var s = JSON.parse(x.responseText).d;
            document.getElementById(goodId).innerHTML = s.GoodCount;
            document.getElementById(errorId).innerHTML = s.BadCount;
        };
        x.send("{}");
    }
    return {
        Init: function (good, error, refreshRate, url) { goodId = good; errorId = error; rate = refreshRate; baseUrl = url; },
        Start: function () { if (!timer && rate > 0) timer = setInterval(refresh, rate); }
    };
})();

// Count-down (next run) and count-up (last run) clocks written into labels, ticking each second.
GalbeVik.timerControl = function () {
    var clocks = [], handle;
    function show(c) {
        var el = document.getElementById(c.id);
        if (el) el.innerHTML = Math.floor(c.s / 60) + ":" + ("0" + (c.s % 60)).slice(-2);
    }
    function add(id, min, sec, step) { var c = { id: id, s: min * 60 + sec, step: step }; clocks.push(c); show(c); }
    return {
        addDown: function (id, min, sec) { add(id, min, sec, -1); },
        addUp: function (id, min, sec) { add(id, min, sec, 1); },
        start: function () {
            handle = setInterval(function () {
                for (var i = 0; i < clocks.length; i++) { var c = clocks[i]; if (c.s + c.step >= 0) { c.s += c.step; show(c); } }
            }, 1000);
        },
        stop: function () { clearInterval(handle); }
    };
};

// The user pages (flow_userAdd, flow_userManagement): pwd, pwd2 and vldMatch are set by the page.
var pwd, pwd2, vldMatch;
function CheckPwds() {
    if (pwd && pwd2 && vldMatch) vldMatch.style.display = (pwd2.value === "" || pwd.value === pwd2.value) ? "none" : "inline";
}
// Default logins ("") take a password; LDAP logins take an LDAP group instead.
function loginType_Changed(type) {
    var p = document.getElementById("rowPassword"), g = document.getElementById("rowLdapGroup");
    if (p) p.style.display = type ? "none" : "";
    if (g) g.style.display = type === "ldap" ? "" : "none";
}

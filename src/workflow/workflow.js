// Client functions that the task pages' route buttons (ExecuteSubmit) and the trace grid's cells
// (OnMouseOverView, OnMouseOutView, OnLinkView) call, as their code-behinds write them.

// Posts a DataStore of these params (and lists, as XML) to this page; returns the reply's XML document.
function PostDs(params, lists) {
    var xml = '<DataStore>';
    for (var name in params)
        xml += '<Param Name="' + name + '">' + XmlText(params[name]) + '</Param>';
    var request = new XMLHttpRequest();
    request.open('POST', location.href, false);
    request.setRequestHeader('Content-Type', 'text/xml');
    request.send(xml + (lists || '') + '</DataStore>');
    return request.responseXML;
}

function XmlText(value) {
    return String(value == null ? '' : value).replace(/&/g, '&amp;').replace(/</g, '&lt;').replace(/>/g, '&gt;').replace(/"/g, '&quot;');
}

function DsParam(ds, name) {
    var params = ds.getElementsByTagName('Param');
    for (var i = 0; i < params.length; i++)
        if (params[i].getAttribute('Name') == name) return params[i];
    return null;
}

function DsValue(ds, name) {
    var param = DsParam(ds, name);
    return param ? param.textContent : '';
}

// Submits the work item along one route: funcType Weak is an outer link, flag the route's result,
// taskId the next task; with isAllowSelectUser T the user picks the next task's executors first.
function ExecuteSubmit(funcType, taskId, flag, isEnd, nextHisUser, nextName, dispatchType, name, executorType, executor, isAllowSelectUser) {
    var item = PostDs({ Action: 'query' });
    var users = '';
    if (isAllowSelectUser == 'T' && isEnd != 'T') {
        var list = PostDs({ Action: 'getuserlist', Executer: executor, ExecuterType: executorType, FlowId: DsValue(item, 'FlowId') }).getElementsByTagName('Item');
        var shown = [], ids = [], names = [];
        for (var i = 0; i < list.length; i++) {
            ids.push(list[i].getAttribute('Id'));
            names.push(list[i].getAttribute('UserName') || list[i].getAttribute('Name'));
            shown.push(ids[i] + ' ' + names[i]);
        }
        var chosen = prompt(nextName + '\n' + shown.join('\n'), ids.join(','));
        if (chosen == null) return;
        chosen = ',' + chosen.replace(/\s/g, '') + ',';
        for (var i = 0; i < list.length; i++)
            if (chosen.indexOf(',' + ids[i] + ',') != -1)
                users += '<Item Id="' + XmlText(ids[i]) + '" UserName="' + XmlText(names[i]) + '"/>';
    }
    var reply = PostDs({ Action: 'submit', WorkItemId: DsValue(item, 'WorkItemId'), TaskDefineId: DsValue(item, 'TaskDefineId'),
        FlowId: DsValue(item, 'FlowId'), FormId: DsValue(item, 'FormId'), Result: flag, ResultId: taskId, ResultName: name,
        Advice: DsValue(item, 'Advice'), FuncType: funcType, DispatchType: dispatchType }, '<List Name="AuditUser">' + users + '</List>');
    var result = DsParam(reply, 'DbResult');
    alert(result && result.getAttribute('Msg') ? result.getAttribute('Msg') : DsValue(reply, 'IsFlag') == 'T' ? '流程已结束' : name + '：已提交');
    location.reload();
}

function OnMouseOverView(cell) {
    cell.style.outline = '2px solid #FF9900';
}

function OnMouseOutView(cell) {
    cell.style.outline = '';
}

// userIds and itemIds: the executors and work items (comma-separated) of the cell's task.
function OnLinkView(cell, userIds, itemIds) {
    window.open('/workflow/businessframe/FlowDetailInfo.aspx?ItemId=' + encodeURIComponent(itemIds));
}

// Drives the article-release page: two paged lists of a catalog's articles, released and not
// released, and the buttons that move the selected articles between them.
(function () {
    'use strict';

    var root = document.getElementById('release-root');
    if (!root) {
        return;
    }
    var catalog = document.getElementById('release-catalog');
    var market = document.getElementById('release-market');
    var status = document.getElementById('release-status');
    var tokenInput = root.querySelector('input[name="__RequestVerificationToken"]');
    var panels = {};

    function showStatus(text, isError) {
        status.textContent = text;
        status.className = 'alert ' + (isError ? 'alert--danger' : 'alert--info');
        status.hidden = !text;
    }

    function load(kind, page) {
        var panel = panels[kind];
        panel.page = page || 1;
        var query = new URLSearchParams({
            catalogId: catalog.value, kind: kind, page: panel.page, q: panel.search.value
        });
        return fetch('/release/list?' + query, { credentials: 'same-origin' })
            .then(function (response) {
                if (!response.ok) { throw new Error(response.status); }
                return response.text();
            })
            .then(function (html) { panel.list.innerHTML = html; })
            .catch(function () { showStatus('Die Liste konnte nicht geladen werden.', true); });
    }

    function loadBoth() {
        return Promise.all([load('unassigned', panels.unassigned.page), load('assigned', panels.assigned.page)]);
    }

    function move(action, kind) {
        var articles = Array.prototype.map.call(
            panels[kind].list.querySelectorAll('input[type="checkbox"]:checked'), function (box) { return box.value; });
        if (!articles.length) {
            showStatus('Bitte zuerst Artikel markieren.', true);
            return;
        }
        var body = new URLSearchParams();
        body.append('catalogId', catalog.value);
        articles.forEach(function (article) { body.append('articleNumbers', article); });
        fetch('/release/' + action, {
            method: 'POST', credentials: 'same-origin', body: body,
            headers: tokenInput ? { 'RequestVerificationToken': tokenInput.value } : {}
        })
            .then(function (response) {
                if (!response.ok) { throw new Error(response.status); }
                return response.json();
            })
            .then(function (result) {
                showStatus(result.count + (action === 'assign' ? ' Artikel freigegeben.' : ' Artikel entfernt.'), false);
                return loadBoth();
            })
            .catch(function () { showStatus('Die Änderung konnte nicht gespeichert werden.', true); });
    }

    root.querySelectorAll('section[data-kind]').forEach(function (section) {
        var kind = section.getAttribute('data-kind');
        var panel = panels[kind] = {
            page: 1, list: section.querySelector('[data-list]'), search: section.querySelector('[data-search]')
        };
        var timer;
        panel.search.addEventListener('input', function () {
            clearTimeout(timer);
            timer = setTimeout(function () { load(kind, 1); }, 300);
        });
        panel.list.addEventListener('click', function (event) {
            var button = event.target.closest('button[data-page]');
            if (button && !button.disabled) {
                load(kind, parseInt(button.getAttribute('data-page'), 10));
            }
        });
    });

    root.querySelector('[data-action="assign"]').addEventListener('click', function () { move('assign', 'unassigned'); });
    root.querySelector('[data-action="remove"]').addEventListener('click', function () { move('remove', 'assigned'); });

    catalog.addEventListener('change', function () {
        showStatus('', false);
        panels.unassigned.page = panels.assigned.page = 1;
        loadBoth();
    });

    // The market narrows the catalogs to choose from.
    market.addEventListener('change', function () {
        var first = null;
        Array.prototype.forEach.call(catalog.options, function (option) {
            option.hidden = market.value !== '' && option.getAttribute('data-market') !== market.value;
            if (!option.hidden && first === null) { first = option; }
        });
        if (first && catalog.selectedOptions[0].hidden) {
            catalog.value = first.value;
            catalog.dispatchEvent(new Event('change'));
        }
    });

    loadBoth();
})();

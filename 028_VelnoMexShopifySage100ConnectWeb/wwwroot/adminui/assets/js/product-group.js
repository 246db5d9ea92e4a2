// Drives the product-group editor (/product-groups): the shop and group selectors, the group
// head with its lead article and option axes, and the two paged article lists. The markup
// comes from the page; lists come back as partial views, everything else as JSON.
(function () {
    'use strict';

    var root = document.getElementById('group-root');
    if (!root) {
        return;
    }
    var shopSelect = document.getElementById('group-shop');
    var groupSelect = document.getElementById('group-select');
    var head = document.getElementById('group-head');
    var leadInput = document.getElementById('group-lead');
    var suggestions = document.getElementById('group-lead-suggestions');
    var leadHint = document.getElementById('group-lead-hint');
    var status = document.getElementById('group-status');
    var empty = document.getElementById('group-empty');
    var grid = root.querySelector('.group-grid');
    var tokenInput = root.querySelector('input[name="__RequestVerificationToken"]');
    var panels = {};
    var currentLead = '';

    function shop() {
        var option = shopSelect.selectedOptions[0];
        return { shopId: shopSelect.value, mandant: option ? option.getAttribute('data-mandant') : '' };
    }

    function groupId() {
        return groupSelect.value;
    }

    function getJson(url, params) {
        return fetch(url + '?' + new URLSearchParams(params), { credentials: 'same-origin' })
            .then(function (response) {
                if (!response.ok) { throw new Error(response.status); }
                return response.json();
            });
    }

    function post(url, fields) {
        var body = new URLSearchParams();
        Object.keys(fields).forEach(function (name) {
            [].concat(fields[name]).forEach(function (value) { body.append(name, value == null ? '' : value); });
        });
        return fetch(url, {
            method: 'POST', credentials: 'same-origin', body: body,
            headers: tokenInput ? { 'RequestVerificationToken': tokenInput.value } : {}
        })
            .then(function (response) {
                if (!response.ok) { throw new Error(response.status); }
                return response.json();
            })
            .then(function (result) {
                if (!result.success) { throw new Error(result.error || 'Die Änderung wurde abgelehnt.'); }
                return result;
            })
            .catch(function (error) {
                showError(/^\d+$/.test(error.message) ? 'Die Änderung konnte nicht gespeichert werden.' : error.message);
                throw error;
            });
    }

    function showError(text) {
        if (head.hidden) {
            alert(text);
            return;
        }
        status.textContent = text;
        status.className = 'alert alert--danger group-status';
    }

    // ---- Groups -------------------------------------------------------------------

    function loadGroups(selected) {
        return getJson('/product-groups/groups', shop()).then(function (groups) {
            groupSelect.length = 1;
            groups.forEach(function (group) {
                var caption = (group.label || 'Gruppe ohne Leitartikel') + ' (' + group.members + ')'
                    + (group.managed ? '' : ' – aus dem Shop');
                groupSelect.add(new Option(caption, group.group));
            });
            groupSelect.value = selected || '';
            return openGroup();
        });
    }

    function openGroup() {
        var open = !!groupId();
        head.hidden = !open;
        grid.hidden = !open;
        empty.hidden = open;
        Object.keys(panels).forEach(function (kind) { panels[kind].selected.clear(); });
        if (!open) {
            return Promise.resolve();
        }
        return Promise.all([loadHead(), loadList('candidates', 1), loadList('members', 1)]);
    }

    function loadHead() {
        return getJson('/product-groups/group', { groupUId: groupId() }).then(function (group) {
            currentLead = group.lead || '';
            leadInput.value = currentLead;
            leadHint.textContent = group.leadDescription || '';
            root.querySelectorAll('input[data-axis]').forEach(function (input) {
                input.value = group.optionNames[parseInt(input.getAttribute('data-axis'), 10) - 1] || '';
            });
            status.textContent = group.status;
            status.className = 'alert ' + (group.complete ? 'alert--info' : 'alert--warn') + ' group-status';
        });
    }

    // ---- Lists --------------------------------------------------------------------

    function loadList(kind, page) {
        var panel = panels[kind];
        panel.page = page;
        var params = shop();
        params.kind = kind;
        params.groupUId = groupId();
        params.page = page;
        params.q = panel.search.value;
        return fetch('/product-groups/list?' + new URLSearchParams(params), { credentials: 'same-origin' })
            .then(function (response) {
                if (!response.ok) { throw new Error(response.status); }
                return response.text();
            })
            .then(function (html) {
                panel.list.innerHTML = html;
                panel.list.querySelectorAll('.group-list__item').forEach(function (item) {
                    var selected = panel.selected.has(item.getAttribute('data-article'));
                    item.classList.toggle('is-selected', selected);
                    item.querySelector('.group-list__check').checked = selected;
                });
                updateSelection(kind);
            })
            .catch(function () { panel.list.innerHTML = '<div class="group-panel__meta">Die Liste konnte nicht geladen werden.</div>'; });
    }

    function updateSelection(kind) {
        var panel = panels[kind];
        var boxes = panel.list.querySelectorAll('.group-list__check');
        panel.selection.hidden = panel.selected.size === 0;
        panel.count.textContent = panel.selected.size + ' markiert';
        panel.pageBox.checked = boxes.length > 0 && Array.prototype.every.call(boxes, function (box) { return box.checked; });
    }

    function setSelected(kind, box, selected) {
        var item = box.closest('.group-list__item');
        box.checked = selected;
        item.classList.toggle('is-selected', selected);
        panels[kind].selected[selected ? 'add' : 'delete'](item.getAttribute('data-article'));
    }

    function move(action, kind) {
        var articles = Array.from(panels[kind].selected);
        if (!articles.length) {
            showError('Bitte zuerst Artikel markieren.');
            return;
        }
        post('/product-groups/' + action, { groupUId: groupId(), articleNumbers: articles })
            .then(function () { return loadGroups(groupId()); })
            .catch(function () { });
    }

    root.querySelectorAll('section[data-kind]').forEach(function (section) {
        var kind = section.getAttribute('data-kind');
        var panel = panels[kind] = {
            page: 1,
            selected: new Set(),
            list: section.querySelector('[data-list]'),
            search: section.querySelector('[data-search]'),
            selection: section.querySelector('[data-selection]'),
            count: section.querySelector('[data-selection-count]'),
            pageBox: section.querySelector('[data-select-page]')
        };
        var timer;
        panel.search.addEventListener('input', function () {
            clearTimeout(timer);
            timer = setTimeout(function () { loadList(kind, 1); }, 300);
        });
        panel.pageBox.addEventListener('change', function () {
            panel.list.querySelectorAll('.group-list__check').forEach(function (box) { setSelected(kind, box, panel.pageBox.checked); });
            updateSelection(kind);
        });
        section.querySelector('[data-clear-selection]').addEventListener('click', function () {
            panel.selected.clear();
            panel.list.querySelectorAll('.group-list__check').forEach(function (box) { setSelected(kind, box, false); });
            updateSelection(kind);
        });
        panel.list.addEventListener('click', function (event) {
            var button = event.target.closest('button[data-page]');
            if (button && !button.disabled) {
                loadList(kind, parseInt(button.getAttribute('data-page'), 10));
            }
        });
        panel.list.addEventListener('change', function (event) {
            var target = event.target;
            if (target.classList.contains('group-list__check')) {
                setSelected(kind, target, target.checked);
                updateSelection(kind);
            } else if (target.classList.contains('group-option__input')) {
                var item = target.closest('.group-list__item');
                post('/product-groups/option-value', {
                    groupUId: groupId(),
                    articleNumber: item.getAttribute('data-article'),
                    variationId: item.getAttribute('data-variation'),
                    position: target.getAttribute('data-position'),
                    optionValue: target.value
                }).then(function () {
                    target.classList.toggle('is-missing', target.value.trim() === '');
                    return loadHead();
                }).catch(function () { });
            }
        });
    });

    root.querySelector('[data-action="add"]').addEventListener('click', function () { move('add', 'candidates'); });
    root.querySelector('[data-action="remove"]').addEventListener('click', function () { move('remove', 'members'); });

    // ---- Head: axes and lead article -------------------------------------------------

    root.querySelectorAll('input[data-axis]').forEach(function (input) {
        input.addEventListener('change', function () {
            post('/product-groups/option-name', { groupUId: groupId(), position: input.getAttribute('data-axis'), optionName: input.value })
                .then(function () { return Promise.all([loadHead(), loadList('members', panels.members.page)]); })
                .catch(function () { loadHead(); });
        });
    });

    function setLead(article) {
        closeSuggestions();
        post('/product-groups/lead', { groupUId: groupId(), articleNumber: article })
            .then(function () { return loadGroups(groupId()); })
            .catch(function () { leadInput.value = currentLead; });
    }

    function closeSuggestions() {
        suggestions.hidden = true;
        leadInput.setAttribute('aria-expanded', 'false');
    }

    var suggestTimer;
    leadInput.addEventListener('input', function () {
        clearTimeout(suggestTimer);
        suggestTimer = setTimeout(function () {
            getJson('/product-groups/lead-candidates', { groupUId: groupId(), q: leadInput.value }).then(function (candidates) {
                suggestions.innerHTML = '';
                if (!candidates.length) {
                    suggestions.innerHTML = '<li class="lead-suggest__empty">Kein passender Artikel.</li>';
                }
                candidates.forEach(function (candidate) {
                    var item = document.createElement('li');
                    item.className = 'lead-suggest__item';
                    item.setAttribute('role', 'option');
                    item.setAttribute('data-article', candidate.article);
                    var number = document.createElement('span');
                    number.className = 'lead-suggest__number';
                    number.textContent = candidate.article;
                    var title = document.createElement('span');
                    title.className = 'lead-suggest__title';
                    title.textContent = candidate.name || '—';
                    item.append(number, title);
                    if (candidate.ownProduct) {
                        var own = document.createElement('span');
                        own.className = 'lead-suggest__own';
                        own.textContent = 'eigenes Produkt im Shop';
                        item.append(own);
                    }
                    suggestions.append(item);
                });
                suggestions.hidden = false;
                leadInput.setAttribute('aria-expanded', 'true');
            }).catch(function () { closeSuggestions(); });
        }, 250);
    });

    suggestions.addEventListener('mousedown', function (event) {
        var item = event.target.closest('.lead-suggest__item');
        if (item) {
            event.preventDefault();
            leadInput.value = item.getAttribute('data-article');
            setLead(item.getAttribute('data-article'));
        }
    });

    leadInput.addEventListener('keydown', function (event) {
        var items = Array.from(suggestions.querySelectorAll('.lead-suggest__item'));
        var active = items.findIndex(function (item) { return item.classList.contains('is-active'); });
        if (event.key === 'ArrowDown' || event.key === 'ArrowUp') {
            event.preventDefault();
            if (!items.length) { return; }
            var next = event.key === 'ArrowDown' ? Math.min(active + 1, items.length - 1) : Math.max(active - 1, 0);
            items.forEach(function (item, index) { item.classList.toggle('is-active', index === next); });
        } else if (event.key === 'Enter') {
            event.preventDefault();
            var chosen = active >= 0 ? items[active].getAttribute('data-article') : leadInput.value.trim();
            if (chosen !== currentLead) {
                leadInput.value = chosen;
                setLead(chosen);
            } else {
                closeSuggestions();
            }
        } else if (event.key === 'Escape') {
            leadInput.value = currentLead;
            closeSuggestions();
        }
    });

    leadInput.addEventListener('blur', function () {
        closeSuggestions();
        leadInput.value = currentLead;
    });

    // ---- Selectors ---------------------------------------------------------------------

    shopSelect.addEventListener('change', function () { loadGroups(''); });
    groupSelect.addEventListener('change', openGroup);

    document.getElementById('group-create').addEventListener('click', function () {
        post('/product-groups/create', shop())
            .then(function (result) { return loadGroups(result.group); })
            .catch(function () { });
    });

    document.getElementById('group-delete').addEventListener('click', function () {
        if (!groupId() || !confirm('Diese Gruppe wirklich entfernen?')) {
            return;
        }
        post('/product-groups/delete', { groupUId: groupId() })
            .then(function () { return loadGroups(''); })
            .catch(function () { });
    });

    loadGroups('').catch(function () { showError('Die Gruppen konnten nicht geladen werden.'); });
})();

// Behaviour shared by the admin pages: dependent and searchable selects of the table forms,
// regions that refresh themselves, pages that reload while a job runs, and multi-value settings.
(function () {
    'use strict';

    // A child select reloads its options from its lookup URL whenever the field it depends on changes.
    document.querySelectorAll('select[data-depends-on]').forEach(function (select) {
        var parentName = select.getAttribute('data-depends-on');
        var url = select.getAttribute('data-lookup-url');
        var parent = parentName && document.querySelector('[name="' + parentName + '"]');
        if (!parent || !url) {
            return;
        }
        parent.addEventListener('change', function () {
            var replace = function (items, emptyText) {
                select.innerHTML = '';
                if (emptyText) {
                    select.add(new Option(emptyText, ''));
                }
                items.forEach(function (item) { select.add(new Option(item.label, item.value)); });
                select.dispatchEvent(new Event('change'));
            };
            if (!parent.value) {
                replace([], select.getAttribute('data-empty-label'));
                return;
            }
            fetch(url + '?parent=' + encodeURIComponent(parent.value), { credentials: 'same-origin' })
                .then(function (response) {
                    if (!response.ok) { throw new Error(response.status); }
                    return response.json();
                })
                .then(function (items) { replace(items, items.length ? null : '(keine Auswahl vorhanden)'); })
                .catch(function () { replace([], 'Auswahlliste konnte nicht geladen werden'); });
        });
    });

    // Long option lists get a filter field in front of them.
    document.querySelectorAll('select[data-searchable]').forEach(function (select) {
        if (select.options.length < 15) {
            return;
        }
        var filter = document.createElement('input');
        filter.type = 'search';
        filter.className = 'input input--filter';
        filter.placeholder = 'Filtern …';
        filter.addEventListener('input', function () {
            var term = filter.value.toLowerCase();
            Array.prototype.forEach.call(select.options, function (option) {
                option.hidden = term !== '' && option.value !== '' && option.text.toLowerCase().indexOf(term) < 0;
            });
        });
        select.parentNode.insertBefore(filter, select);
    });

    // Status regions (dashboard tiles, transfer status) fetch their partial again every few seconds.
    document.querySelectorAll('[data-refresh-url]').forEach(function (region) {
        var seconds = parseInt(region.getAttribute('data-refresh-seconds'), 10) || 30;
        setInterval(function () {
            if (document.hidden || region.contains(document.activeElement)) {
                return;
            }
            fetch(region.getAttribute('data-refresh-url'), { credentials: 'same-origin' })
                .then(function (response) { return response.ok ? response.text() : null; })
                .then(function (html) { if (html !== null) { region.innerHTML = html; } })
                .catch(function () { });
        }, seconds * 1000);
    });

    // A page that waits for the connector reloads itself until the result is there.
    var reload = document.querySelector('[data-reload-seconds]');
    if (reload) {
        setTimeout(function () { location.reload(); },
            (parseInt(reload.getAttribute('data-reload-seconds'), 10) || 5) * 1000);
    }

    // Multi-value settings are stored comma separated.
    document.querySelectorAll('form[data-csv="True"]').forEach(function (form) {
        form.addEventListener('submit', function () {
            var values = Array.prototype.filter.call(form.querySelectorAll('[data-csv-item]'), function (box) { return box.checked; })
                .map(function (box) { return box.value; });
            form.querySelector('input[name="value"]').value = values.join(',');
        });
    });
})();

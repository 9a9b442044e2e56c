/*
 * ui.spinedit: a text box whose value steps up and down by buttons, the arrow keys and held
 * buttons. The options increment and decrement, when given, compute the new text as
 * function (widget, text, cursor), where cursor counts the characters after the caret (null
 * when the caret is unknown); otherwise the text is stepped as a number.
 */
(function ($) {
    $.widget('ui.spinedit', {
        options: {
            showButton: true,
            repeatWait: 500,
            repeatInterval: 100,
            stepValue: 1,
            minValue: null,
            maxValue: null,
            decimalPosition: null,
            chars: null,
            increment: null,
            decrement: null
        },

        _create: function () {
            var self = this;
            this.element.addClass('ui-spinedit-input').wrap('<span class="ui-spinedit"></span>');
            this.wrapper = this.element.parent();
            if (this.options.showButton) {
                this.buttons = $('<span class="ui-spinedit-buttons">' +
                    '<span class="ui-spinedit-up ui-state-default"><span class="ui-icon ui-icon-triangle-1-n"></span></span>' +
                    '<span class="ui-spinedit-down ui-state-default"><span class="ui-icon ui-icon-triangle-1-s"></span></span>' +
                    '</span>').appendTo(this.wrapper);
                this.buttons.children().each(function () {
                    var isUp = $(this).hasClass('ui-spinedit-up');
                    $(this).on('mousedown', function (event) {
                        event.preventDefault();
                        self._startRepeat(isUp);
                    }).on('mouseup mouseleave', function () {
                        self._stopRepeat();
                    });
                });
            }
            this.element.on('keydown.spinedit', function (event) {
                if (event.which === 38 || event.which === 40) {
                    event.preventDefault();
                    self._step(event.which === 38);
                }
            }).on('keypress.spinedit', function (event) {
                var chars = self.options.chars;
                if (!chars || event.which < 32 || event.ctrlKey || event.altKey || event.metaKey) {
                    return;
                }
                if (chars.indexOf(String.fromCharCode(event.which)) === -1) {
                    event.preventDefault();
                }
            });
            this._setOption('disabled', this.options.disabled);
        },

        _setOption: function (key, value) {
            this._super(key, value);
            if (key === 'disabled') {
                this.element.prop('disabled', !!value);
                if (this.buttons) {
                    this.buttons.children().toggleClass('ui-state-disabled', !!value);
                }
            }
        },

        _destroy: function () {
            this._stopRepeat();
            this.element.off('.spinedit').removeClass('ui-spinedit-input');
            if (this.buttons) {
                this.buttons.remove();
            }
            this.element.unwrap();
        },

        _getDefaultValue: function () {
            var o = this.options, value = 0;
            if (o.minValue != null && value < o.minValue) {
                value = o.minValue;
            }
            if (o.maxValue != null && value > o.maxValue) {
                value = o.maxValue;
            }
            return value;
        },

        _getCursor: function () {
            var input = this.element[0];
            if (document.activeElement !== input || typeof input.selectionStart !== 'number') {
                return null;
            }
            return input.value.length - input.selectionStart;
        },

        _step: function (isUp) {
            if (this.options.disabled) {
                return;
            }
            var text = this.element.val(), cursor = this._getCursor(),
                step = isUp ? this.options.increment : this.options.decrement,
                result = step ? step(this, text, cursor) : this._stepNumber(text, isUp);
            this.element.val(result);
            if (cursor !== null && typeof this.element[0].setSelectionRange === 'function') {
                var position = Math.max(result.length - cursor, 0);
                this.element[0].setSelectionRange(position, position);
            }
        },

        _stepNumber: function (text, isUp) {
            var o = this.options, value = parseFloat(text);
            if (isNaN(value)) {
                value = this._getDefaultValue();
            } else {
                value += isUp ? o.stepValue : -o.stepValue;
                if ((o.minValue != null && value < o.minValue) || (o.maxValue != null && value > o.maxValue)) {
                    return text;
                }
            }
            if (o.decimalPosition != null) {
                return value.toFixed(o.decimalPosition);
            }
            return String(parseFloat(value.toFixed(10)));
        },

        _startRepeat: function (isUp) {
            var self = this;
            this._stopRepeat();
            this._step(isUp);
            this.timer = setTimeout(function repeat() {
                self._step(isUp);
                self.timer = setTimeout(repeat, self.options.repeatInterval);
            }, this.options.repeatWait);
        },

        _stopRepeat: function () {
            if (this.timer) {
                clearTimeout(this.timer);
                this.timer = null;
            }
        }
    });
})(jQuery);

DELETE FROM anketa;
DELETE FROM users;
DELETE FROM ruxsat;
INSERT INTO anketa (id, barcode) VALUES (1, 'A1'), (2, 'A2'), (3, 'A3'), (4, 'A4'), (5, 'A5');
INSERT INTO users (id, name, consul, password, login, IsAdmin) VALUES (1, 'Ali', 'Tashkent', 'p1', 'ali', 0), (2, 'Boss', 'Tashkent', 'p2', 'boss', 1);
